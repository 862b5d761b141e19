using System;
using System.Security.AccessControl;
using System.Security.Principal;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Security.Applicators;
using GarmeVan.Common.User;

namespace GarmeVan.Common.Security
{
    public enum AccessRight
    {
        Read,
        Modify,
        FullControl
    }

    /// <summary>
    /// Checks and repairs a user's rights on its own profile folder (004 IGarmeVanServiceUsers.VerifyProfileAccess /
    /// RepairProfileAccess): the SID comes from the account name, the folder from the machine's profile list.
    /// </summary>
    public static class ProfileAccess
    {
        public static ProfileAccessResult VerifyProfileAccess(UserInfo userInfo)
            => Run(userInfo, FileSystemRights.FullControl, false);

        public static ProfileAccessResult AdaptProfileAccess(UserInfo userInfo, AccessRight accessRight)
            => Run(userInfo, ToFileSystemRights(accessRight), true);

        private static FileSystemRights ToFileSystemRights(AccessRight accessRight)
        {
            switch (accessRight)
            {
                case AccessRight.Read: return FileSystemRights.ReadAndExecute;
                case AccessRight.Modify: return FileSystemRights.Modify;
                default: return FileSystemRights.FullControl;
            }
        }

        private static ProfileAccessResult Run(UserInfo userInfo, FileSystemRights rights, bool repair)
        {
            SecurityIdentifier sid;
            try
            {
                sid = (SecurityIdentifier)new NTAccount(userInfo.DownLevelLogonName).Translate(typeof(SecurityIdentifier));
            }
            catch (Exception ex)
            {
                var failed = new ProfileAccessResult();
                failed.Issues.Add($"Unknown user {userInfo.DownLevelLogonName} - {ex.Message}");
                return failed;
            }

            var profilePath = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\" + sid.Value, "ProfileImagePath", null) as string;
            if (profilePath == null)
            {
                var noProfile = new ProfileAccessResult { UserSid = sid.Value };
                noProfile.Issues.Add($"No profile registered for {sid.Value}.");
                return noProfile;
            }

            return ProfileAccessManager.EnsureRights(sid, Environment.ExpandEnvironmentVariables(profilePath), rights, repair);
        }
    }
}
