using Microsoft.Win32;

namespace PelsaVik.Core.Util.Configuration
{
    /// <summary>
    /// Registry settings shared by the products.
    /// </summary>
    public static class RegistryConfiguration
    {
        private const string cUninstallRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        /// <summary>
        /// Writes the version that Programs and Features shows for the installed product.
        /// </summary>
        /// <param name="guid">The product code of the installed product.</param>
        /// <param name="version">The version.</param>
        /// <returns>false when the product is not installed.</returns>
        public static bool WriteDisplayVersion(string guid, string version)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(cUninstallRegistryKey + guid, true))
            {
                if (key == null)
                {
                    return false;
                }

                key.SetValue("DisplayVersion", version);
                return true;
            }
        }
    }
}
