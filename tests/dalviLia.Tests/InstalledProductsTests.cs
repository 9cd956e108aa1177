/*
 * Seeds product subkeys under the vendor Products key in the 32-bit local-machine view. It then
 * checks that InstallHelper.ColAspenProducts lists titled products in title order, and that the
 * list is empty when the key is absent. The Registry collection runs these tests one at a time,
 * and the base class deletes the vendor key after each test.
 */
using System.Linq;
using Xunit;

namespace dalviLia.Tests
{
    [Collection("Registry")]
    public class InstalledProductsTests : RegistryTest
    {
        const string ProductsKey = @"SOFTWARE\BelneLia\Setup\Products";

        static void AddProduct(string key, string title, string version, string code)
        {
            // A null title leaves out ATProductTitle, which is the case the listing must drop.
            var product = LocalMachine32.CreateSubKey(ProductsKey + @"\" + key);
            if (title != null)
                product.SetValue("ATProductTitle", title);
            product.SetValue("ATProductVersion", version);
            product.SetValue("ProductVersion", version);
            product.SetValue("ProductCode", code);
            product.SetValue("AspenInstallDate", "20260101");
        }

        [Fact]
        public void InstalledProductsAreListedByTitleWithoutUntitledOnes()
        {
            AddProduct("p1", "Zeta Planner", "12.1.0.0", "{11111111-0000-0000-0000-000000000001}");
            AddProduct("p2", "Alpha Designer", "11.0.2.0", "{11111111-0000-0000-0000-000000000002}");
            AddProduct("p3", null, "10.0.0.0", "{11111111-0000-0000-0000-000000000003}");

            var products = new InstallHelper().ColAspenProducts;

            // p2 was added after p1 yet comes first, so the order follows the title; untitled p3
            // is absent, which makes index 0 p2.
            Assert.Equal(new[] { "Alpha Designer", "Zeta Planner" }, products.Select(p => p.AspenTitle));
            Assert.Equal("{11111111-0000-0000-0000-000000000002}", products[0].InstalledProductCode);
            Assert.Equal("11.0.2.0", products[0].ProductVersion);
        }

        [Fact]
        public void NoProductsKeyGivesAnEmptyList()
        {
            Assert.Empty(new InstallHelper().ColAspenProducts);
        }
    }
}
