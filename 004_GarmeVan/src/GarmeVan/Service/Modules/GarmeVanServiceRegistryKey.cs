using System;
using System.Diagnostics;
using Microsoft.Win32;
using NativeWin32;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Registry;
using GarmeVan.Common.Security;
using GarmeVan.Service.Utils;

namespace GarmeVan.Service.Modules
{
    public sealed class GarmeVanServiceRegistryKey : GarmeVanRegistryKey
    {
        private readonly bool _elevated;

        public GarmeVanServiceRegistryKey(string path, bool elevated = false) : base(path)
        {
            _elevated = elevated;
        }

        protected override T PerformWithKey<T>(Func<RegistryKey, T> action, bool writable)
        {
            if (Hive == RegistryHive.CurrentUser)
            {
                return ImpersonationHelper.RunImpersonatedAsCaller(userAccess => PerformWithKey(userAccess.UserRegistry, action, writable));
            }

            if (writable && _elevated)
            {
                ResetRegistryOwner();
            }

            return base.PerformWithKey(action, writable);
        }

        protected override IRegistryKey CreateInstanceFromPath(string path)
        {
            return new GarmeVanServiceRegistryKey(path, _elevated);
        }

        private void ResetRegistryOwner()
        {
            using (var currentProcess = Process.GetCurrentProcess())
            {
                ProcessUtils.EnablePrivilege("SeTakeOwnershipPrivilege", currentProcess);
                ProcessUtils.EnablePrivilege("SeBackupPrivilege", currentProcess);
            }

            var localSystemSid = new System.Security.Principal.SecurityIdentifier(
                System.Security.Principal.WellKnownSidType.LocalSystemSid,
                null);

            using (var baseKey = RegistryKey.OpenBaseKey(Hive, DefaultAppRegistryView))
            using (var takeOwnershipSubKey = baseKey.OpenSubKey(PathWithoutHive, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.TakeOwnership))
            {
                if (takeOwnershipSubKey == null)
                {
                    return;
                }

                var security = takeOwnershipSubKey.GetAccessControl(System.Security.AccessControl.AccessControlSections.Owner);
                security.SetOwner(localSystemSid);
                takeOwnershipSubKey.SetAccessControl(security);
            }

            using (var baseKey = RegistryKey.OpenBaseKey(Hive, DefaultAppRegistryView))
            using (var changePermissionSubKey = baseKey.OpenSubKey(PathWithoutHive, RegistryKeyPermissionCheck.ReadWriteSubTree, System.Security.AccessControl.RegistryRights.ChangePermissions))
            {
                var security = changePermissionSubKey.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);
                security.AddAccessRule(new System.Security.AccessControl.RegistryAccessRule(localSystemSid, System.Security.AccessControl.RegistryRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                changePermissionSubKey.SetAccessControl(security);
            }

        }
    }
}
