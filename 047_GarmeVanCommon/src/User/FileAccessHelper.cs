/*
 * Works out what a user may do on a path. It first gathers the user's security identifiers, which
 * are the user's own plus every group reached through nested membership. It then matches them
 * against the path's access rules. Special system accounts are translated straight to one
 * identifier. Directory lookup errors give an empty list, and any error while reading rules gives
 * no rights at all.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GarmeVan.Common.User
{
    public static class FileAccessHelper
    {
        public static SecurityIdentifier[] GetUserSecurityIdentifiers(this UserInfo userInfo)
        {
            if (userInfo.IsSystemDomain)
            {
                var id = (SecurityIdentifier) userInfo.IdentityReference.Translate(typeof(SecurityIdentifier));
                return new[] {id};
            }

            var ids = Array.Empty<SecurityIdentifier>();

            try
            {
                using (var principalContext = userInfo.GetPrincipalContext())
                using (var userPrincipal = userInfo.GetUserPrincipal(principalContext))
                {
                    // On any exception from the directory lookup the empty array is returned.
                    ids = GetSid(userPrincipal);
                }
            }
            catch
            {
            }

            return ids;
        }

        /// <summary>
        /// Recurses into each group's own groups, appending to one shared list; a group reached
        /// through two paths is added twice.
        /// </summary>
        private static SecurityIdentifier[] GetSid(Principal principal, List<SecurityIdentifier> sids = null)
        {
            if (principal == null) return Array.Empty<SecurityIdentifier>();
            sids = sids ?? new List<SecurityIdentifier>();

            sids.Add(principal.Sid);
            foreach (var group in principal.GetGroups())
            {
                // Each group is disposed after its subtree has been walked.
                using (group)
                    GetSid(group, sids);
            }

            return sids.ToArray();
        }

        public static FileSystemRights GetFileSystemRights(this UserInfo userInfo, string path)
        {
            return GetFileSystemRights(userInfo.GetUserSecurityIdentifiers(), path);
        }

        public static FileSystemRights GetFileSystemRights(SecurityIdentifier[] identityReferences, string path)
        {
            try
            {
                // Both explicit and inherited rules are read, keyed by SID so they compare
                // directly with the gathered identifiers.
                AuthorizationRuleCollection rules = Directory.GetAccessControl(path)
                    .GetAccessRules(true, true, typeof(SecurityIdentifier));
                var deniedPermissions = (FileSystemRights) 0;
                var allowedPermissions = (FileSystemRights) 0;

                foreach (FileSystemAccessRule accessRule in rules)
                {
                    if (!identityReferences.Contains<IdentityReference>(accessRule.IdentityReference)) continue;
                    if (accessRule.AccessControlType == AccessControlType.Deny)
                        deniedPermissions |= accessRule.FileSystemRights;
                    else
                        allowedPermissions |= accessRule.FileSystemRights;
                }

                // Clears denied bits from the allowed set; example: allowed Read|Write, denied
                // Write gives Read.
                return (allowedPermissions | deniedPermissions) ^ deniedPermissions;
            }
            catch
            {
                return 0;
            }
        }
    }
}
