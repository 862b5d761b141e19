/*
 * Saves and loads one set of service credentials, keeping the password in an LSA secret named by
 * the caller and the user name and domain as two values under the program's HKLM registry key. The
 * value names and the secret name are passed in, so several credential sets can share the key.
 * Reading returns null when any required part is missing.
 */
using JsonRPC;
using Microsoft.Win32;
using GarmeVan.Common.Security;
using GarmeVan.Common.User;
using System;

namespace GarmeVan.Service.Utils
{
    /// <summary>
    /// Utility functions for registry/lsa access to store/read user credentials.
    /// Username+Domain is saved in registry, password in LSA secure storage.
    /// Username+Domain in registry is required to be SYSTEM for that as well as LSA security.
    /// </summary>
    public sealed class UserCredentialStorageHelper
    {
        #region public static methods

        public static UserCredentials GetUserCredentials(string userNameRegistryValueName, string domainRegistryValueName, string lsaPasswordName)
        {
            string password;
            // Any exception while reading the secret is treated as no stored credentials rather
            // than as an error.
            try
            {
                password = LsaUtils.RetrievePrivateData(lsaPasswordName);
            }
            catch (Exception)
            {
                password = null;
            }

            if (password == null)
                return null;

            using (var key = Registry.LocalMachine.OpenSubKey(Win32.GarmeVanRegistryKey))
            {
                // A missing key or user name yields null, while an empty domain is normalized to
                // null.
                if (key == null)
                    return null;

                var userName = key.GetValue(userNameRegistryValueName) as string;
                if (userName == null || string.IsNullOrEmpty(userName))
                    return null;

                var domain = key.GetValue(domainRegistryValueName) as string;
                if (string.IsNullOrEmpty(domain))
                    domain = null;

                return new UserCredentials(userName, password, domain);
            }
        }

        public static void SetUserCredentials(UserCredentials value, string userNameRegistryValueName, string domainRegistryValueName, string lsaPasswordName)
        {
            // A null credential object or an empty user name clears the stored set: the secret is
            // written with a null value and both registry values are deleted, and nothing more
            // happens if the key is absent.
            if (string.IsNullOrEmpty(value?.UserName))
            {
                LsaUtils.StorePrivateData(lsaPasswordName, null);

                using (var key = Registry.LocalMachine.OpenSubKey(Win32.GarmeVanRegistryKey, true))
                {
                    if (key == null)
                        return;

                    key.DeleteValue(userNameRegistryValueName, throwOnMissingValue: false);
                    key.DeleteValue(domainRegistryValueName, throwOnMissingValue: false);

                    key.Close();
                }
            }
            else
            {
                // The secret is written before the registry, so an LSA failure throws before any
                // registry value changes.
                LsaUtils.StorePrivateData(lsaPasswordName, value.Password);

                // CreateSubKey opens the key for writing and creates it if absent; a null domain
                // deletes the stored domain value instead of writing it.
                using (var key = Registry.LocalMachine.CreateSubKey(Win32.GarmeVanRegistryKey))
                {
                    key.SetValue(userNameRegistryValueName, value.UserName);
                    key.SetOrDeleteValue(domainRegistryValueName, value.Domain);

                    key.Close();
                }
            }
        }

        #endregion
    }
}
