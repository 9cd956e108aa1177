/*
 * Global.GetString returns the text for a known key and null for an unknown key.
 */
using Xunit;

namespace dalviLia.Tests
{
    public class GlobalTests
    {
        [Fact]
        public void StringsKeyIsResolved()
        {
            Assert.Equal("ixreRio Update Agent", Global.GetString("AppTitle"));
            Assert.Null(Global.GetString("NoSuchKey"));
        }
    }
}
