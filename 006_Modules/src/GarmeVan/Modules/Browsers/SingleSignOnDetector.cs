using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts.Browsers;

namespace GarmeVan.Modules.Browsers
{
    /// <summary>
    /// Finds the sign-on kinds Windows can hand cookies for: a work account when the machine or user is joined to Azure
    /// Active Directory, Microsoft accounts when one is stored for the user.
    /// </summary>
    internal static class SingleSignOnDetector
    {
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetGetAadJoinInformation(string pcszTenantId, out IntPtr ppJoinInfo);

        [DllImport("netapi32.dll")]
        private static extern void NetFreeAadJoinInformation(IntPtr pJoinInfo);

        public static Task<SingleSignOnCapabilities[]> DetectCapabilitiesAsync()
        {
            return Task.Run(() =>
            {
                var capabilities = new List<SingleSignOnCapabilities>();
                if (IsAzureActiveDirectoryJoined())
                    capabilities.Add(SingleSignOnCapabilities.AzureActiveDirectory);
                using (var identities = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\IdentityCRL\StoredIdentities"))
                {
                    if (identities != null && identities.SubKeyCount > 0)
                        capabilities.Add(SingleSignOnCapabilities.MicrosoftAccounts);
                }
                return capabilities.ToArray();
            });
        }

        private static bool IsAzureActiveDirectoryJoined()
        {
            try
            {
                if (NetGetAadJoinInformation(null, out IntPtr joinInfo) != 0 || joinInfo == IntPtr.Zero)
                    return false;
                NetFreeAadJoinInformation(joinInfo);
                return true;
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
