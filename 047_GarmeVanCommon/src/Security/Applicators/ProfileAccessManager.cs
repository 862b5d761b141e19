using System;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Common.Security.Applicators
{
    /// <summary>
    /// Makes sure a user's SID holds the rights on its profile folder the account needs to work.
    /// </summary>
    public class ProfileAccessManager
    {
        /// <summary>Grants the user modify rights on its profile folder where it lacks them.</summary>
        public ProfileAccessResult ApplySpecialSettingsToEnsureAccountUsability(SecurityIdentifier sid, string profilePath)
            => EnsureRights(sid, profilePath, FileSystemRights.Modify, true);

        /// <summary>Grants the user full control of its profile folder where it lacks it.</summary>
        public ProfileAccessResult Repair(SecurityIdentifier sid, string profilePath)
            => EnsureRights(sid, profilePath, FileSystemRights.FullControl, true);

        /// <summary>Checks that the user holds the rights on its profile folder; with repair, grants what is missing.</summary>
        internal static ProfileAccessResult EnsureRights(SecurityIdentifier sid, string profilePath, FileSystemRights rights, bool repair)
        {
            var result = new ProfileAccessResult { UserSid = sid?.Value, ProfilePath = profilePath };
            try
            {
                if (!Directory.Exists(profilePath))
                {
                    result.Issues.Add($"Profile folder {profilePath} does not exist.");
                    return result;
                }
                result.ProfileFound = true;

                var security = Directory.GetAccessControl(profilePath);
                var granted = security.GetAccessRules(true, true, typeof(SecurityIdentifier))
                    .OfType<FileSystemAccessRule>()
                    .Where(r => r.IdentityReference.Equals(sid) && r.AccessControlType == AccessControlType.Allow)
                    .Aggregate((FileSystemRights)0, (all, r) => all | r.FileSystemRights);
                if ((granted & rights) != rights && !repair)
                {
                    result.Issues.Add($"{sid} lacks {rights} on {profilePath}.");
                    result.CanRepair = true;
                    return result;
                }
                if ((granted & rights) != rights)
                {
                    security.AddAccessRule(new FileSystemAccessRule(sid, rights, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(profilePath, security);
                    result.Changes.Add($"Granted {rights} on {profilePath} to {sid}.");
                    result.Changed = true;
                }
                result.Valid = true;
            }
            catch (Exception ex)
            {
                result.Issues.Add($"Failed to check access rights of {profilePath} - {ex.Message}");
            }
            return result;
        }
    }
}
