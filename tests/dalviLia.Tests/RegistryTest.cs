using System;
using Microsoft.Win32;
using Xunit;

namespace dalviLia.Tests
{
    /// <summary>
    /// Under Mono the registry is a folder of files shared by every test: the classes that touch it
    /// run one at a time, and each test removes the vendor key it wrote under.
    /// </summary>
    [CollectionDefinition("Registry", DisableParallelization = true)]
    public class RegistryCollection { }

    public abstract class RegistryTest : IDisposable
    {
        protected const string SettingsKey = @"SOFTWARE\BelneLia\ixreRio Update Agent\Settings";

        protected static RegistryKey LocalMachine32
        {
            get { return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32); }
        }

        public void Dispose()
        {
            LocalMachine32.DeleteSubKeyTree(@"SOFTWARE\BelneLia", false);
        }
    }
}
