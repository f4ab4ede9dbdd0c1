/*
 * Reads and writes the proxy address and the proxy's user and password as strings under one key of
 * the current user's registry, and reports whether the OS is 64-bit.
 */
using System;
using Microsoft.Win32;

namespace Soldenix.Tools.SelleTra.Operations
{
    public static class RegistryOps
    {
        private const string ProxyKey = @"Software\SOLDENIX\VelteNor\DemoExplorer";

        public static bool CheckIf64()
        {
            return Environment.Is64BitOperatingSystem;
        }

        /// <summary>
        /// A value that isn't saved reads as "".
        /// </summary>
        public static void GetProxySettings(out string url, out string user, out string pswd)
        {
            // OpenSubKey gives null when the key was never created; the null checks then turn all
            // three outputs into "".
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ProxyKey))
            {
                url = key?.GetValue("ProxyUri")?.ToString() ?? "";
                user = key?.GetValue("DomainUser")?.ToString() ?? "";
                pswd = key?.GetValue("DomainUserPassword")?.ToString() ?? "";
            }
        }

        /// <summary>
        /// The values that GetProxySettings returns are never null, so they can always be written
        /// back here.
        /// </summary>
        public static void SaveProxySettings(string url, string user, string pswd)
        {
            // Opens the key, or creates it on the first save.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ProxyKey))
            {
                key.SetValue("ProxyUri", url);
                key.SetValue("DomainUser", user);
                key.SetValue("DomainUserPassword", pswd);
            }
        }
    }
}
