/*
 * Checks that IsInterfaceInstalled("Excel") depends on two things: a registered Excel.Application
 * class and a LoadBehavior value for the add-in under either HKCU or HKLM.
 */
using Microsoft.Win32;
using Xunit;

namespace EPMOfficeActiveX.Tests
{
    // Each case writes its registry keys (Mono keeps them in files) and deletes them after.
    public class InstallTests
    {
        const string AddinKey = @"Software\Microsoft\Office\Excel\Addins\FPMXLClient.Connect";

        /// <summary>
        /// LoadBehavior 3 and 0 count as installed and 2 does not, and without the
        /// Excel.Application key the result is false even with LoadBehavior 3.
        /// </summary>
        [Theory]
        [InlineData(true, "HKCU", 3, true)]
        [InlineData(true, "HKCU", 0, true)]
        [InlineData(true, "HKLM", 3, true)]
        [InlineData(true, "HKCU", 2, false)]
        [InlineData(false, "HKCU", 3, false)]
        public void IsInterfaceInstalledFollowsRegistry(bool officeInstalled, string hive, int loadBehavior, bool expected)
        {
            RegistryKey root = hive == "HKCU" ? Registry.CurrentUser : Registry.LocalMachine;
            try
            {
                if (officeInstalled)
                {
                    Registry.ClassesRoot.CreateSubKey("Excel.Application").Close();
                }
                using (RegistryKey addin = root.CreateSubKey(AddinKey))
                {
                    addin.SetValue("LoadBehavior", loadBehavior);
                }

                Assert.Equal(expected, new EPMOfficeActiveXControl().IsInterfaceInstalled("Excel"));
            }
            finally
            {
                // Passing false means no exception is thrown when a key was never created, as with
                // the case where Office is not installed.
                Registry.ClassesRoot.DeleteSubKeyTree("Excel.Application", false);
                root.DeleteSubKeyTree(AddinKey, false);
            }
        }
    }
}
