/*
 * Applies a user's pending directory access changes to the file system and reports each step
 * through audits. Removals run first, then additions, then modifications, which are handled as a
 * purge followed by a fresh apply. Every path is expanded for the user and skipped with an audit
 * if the directory is missing. The Read, Write and Execute flags become up to four allow and deny
 * rules for the user's SID, split between subfolders and files. A target inside the user's profile
 * triggers an extra profile step after the change. The inherited `changes`, `user` and
 * `currentProgress` fields carry the input and the progress count.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using GarmeVan.Common.Contracts.Service;

namespace GarmeVan.Common.Security.Applicators
{
    public class DirectorySecurityApplicator : SecurityApplicatorBase
    {
        /// <summary>
        /// Progress counts one step per listed change, so a modified right counts once even though
        /// it is both purged and reapplied.
        /// </summary>
        public override int MaxProgress => changes.AddedDirectoryAccessRights.Count + changes.RemovedDirectoryAccessRights.Count + changes.ModifiedDirectoryAccessRights.Count;
        public override string Category => "Directories";

        protected override void OnApplySettings()
        {
            if (MaxProgress == 0)
                return;

            // Removals run before additions, so a path listed in both ends up with the added
            // rights instead of having them purged afterwards.
            foreach (var directoryAccessRightToRemove in changes.RemovedDirectoryAccessRights)
            {
                ApplyDirectoryAccessRightAccountRemoval(directoryAccessRightToRemove);
                currentProgress++;
            }

            foreach (var addedDear in changes.AddedDirectoryAccessRights)
            {
                ApplyDirectoryAccessRight(addedDear);
                currentProgress++;
            }

            // A modification first purges every rule for the user's SID on the directory, so no
            // rule from the earlier setting survives the new apply.
            foreach (var modifiedDear in changes.ModifiedDirectoryAccessRights)
            {
                ApplyDirectoryAccessRightAccountRemoval(modifiedDear);
                ApplyDirectoryAccessRight(modifiedDear);
                currentProgress++;
            }
        }

        public void ApplyDirectoryAccessRight(GarmeVan.Common.Contracts.Service.DirectoryAccessRight directoryAccessRight)
        {
            // The profile path is used only to decide whether the profile follow-up runs after the
            // change.
            var profilePath = MacroResolver.Expand("%USERPROFILE%", user);
            bool wellknownAuthenticatedUserAdded = false;

            try
            {
                var fullPath = MacroResolver.Expand(directoryAccessRight.Path, user);

                if (!Directory.Exists(fullPath))
                {
                    FireAudit($"Failed to inspect directory access rights of {directoryAccessRight.Path} -> Directory do(es) not exist.", AuditType.Normal);
                    return;
                }

                // The profile folder itself counts too, because IsSubFolder treats equal paths as
                // contained.
                if (IsSubFolder(profilePath, fullPath))
                {
                    wellknownAuthenticatedUserAdded = true;
                }

                var directorySecurity = Directory.GetAccessControl(fullPath);

                // Any non-canonical DACL is reordered before rules are removed or added, and an
                // already canonical one is left as it is.
                DisabledInheritance(directorySecurity);

                // The Write flag grants or denies these together: writing, deleting, changing
                // permissions and taking ownership.
                var writeRights = FileSystemRights.Write | FileSystemRights.DeleteSubdirectoriesAndFiles | FileSystemRights.Delete | FileSystemRights.ChangePermissions | FileSystemRights.TakeOwnership;

                // Each flag lands in either the allow or the deny set. Folder rules ignore
                // Execute, while file rules map it to ExecuteFile. For example, with Read only,
                // folders get allow ReadAndExecute and deny writeRights. Files get allow Read and
                // deny writeRights plus ExecuteFile.
                FileSystemRights whitelistRights = Option(directoryAccessRight.Read, FileSystemRights.ReadAndExecute) | Option(directoryAccessRight.Write, writeRights) | Option(directoryAccessRight.Execute, 0);
                FileSystemRights blacklistRights = Option(!directoryAccessRight.Read, FileSystemRights.ReadAndExecute) | Option(!directoryAccessRight.Write, writeRights) | Option(!directoryAccessRight.Execute, 0);
                FileSystemRights fileWhitelistRights = Option(directoryAccessRight.Read, FileSystemRights.Read) | Option(directoryAccessRight.Write, writeRights) | Option(directoryAccessRight.Execute, FileSystemRights.ExecuteFile);
                FileSystemRights fileBlacklistRights = Option(!directoryAccessRight.Read, FileSystemRights.Read) | Option(!directoryAccessRight.Write, writeRights) | Option(!directoryAccessRight.Execute, FileSystemRights.ExecuteFile);

                // Folder rules use ContainerInherit so they reach subfolders. File rules use
                // ObjectInherit with InheritOnly, so they reach files but not the directory
                // itself. A rule is null when its rights are empty, so deny is null when all three
                // flags are true.
                FileSystemAccessRule allow = (whitelistRights != 0) ? new FileSystemAccessRule(user.UserSid, whitelistRights, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow) : null;
                FileSystemAccessRule deny = (blacklistRights != 0) ? new FileSystemAccessRule(user.UserSid, blacklistRights, InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Deny) : null;
                FileSystemAccessRule fileAllow = (fileWhitelistRights != 0) ? new FileSystemAccessRule(user.UserSid, fileWhitelistRights, InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow) : null;
                FileSystemAccessRule fileDeny = (fileBlacklistRights != 0) ? new FileSystemAccessRule(user.UserSid, fileBlacklistRights, InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Deny) : null;

                // Remove all
                RemoveIfAccess(directorySecurity, allow);
                RemoveIfAccess(directorySecurity, deny);
                RemoveIfAccess(directorySecurity, fileAllow);
                RemoveIfAccess(directorySecurity, fileDeny);

                // Now add
                AddIfLeastAccess(directorySecurity, allow);
                AddIfLeastAccess(directorySecurity, deny);
                AddIfLeastAccess(directorySecurity, fileAllow);
                AddIfLeastAccess(directorySecurity, fileDeny);

                FireAudit($"Set Directory {fullPath} Read {directoryAccessRight.Read} Write {directoryAccessRight.Write} Execute {directoryAccessRight.Execute} access rights.", AuditType.Normal);
                // The audit is written before the ACL is stored, so a failing SetAccessControl
                // leaves both the "Set" entry and the failure entry.
                Directory.SetAccessControl(fullPath, directorySecurity);
            }
            catch (Exception ex)
            {
                FireAudit($"Failed to set Directory access rights {directoryAccessRight.Path} Read {directoryAccessRight.Read} Write {directoryAccessRight.Write} Execute {directoryAccessRight.Execute} - {ex.Message}", AuditType.Error);
            }

            // This check runs even after a caught failure. Only a restricted right triggers the
            // follow-up, so a call with all three flags true never reaches EnsureAccountUsability.
            if (wellknownAuthenticatedUserAdded)
            {
                if (!directoryAccessRight.Execute || !directoryAccessRight.Write || !directoryAccessRight.Read)
                {
                    EnsureAccountUsability();
                }
            }
        }

        /// <summary>
        /// Lets ProfileAccessManager restore what the account needs in its profile. Changes are
        /// audited as normal and issues as errors, and any exception becomes one error entry
        /// instead of propagating.
        /// </summary>
        private void EnsureAccountUsability()
        {
            try
            {
                var profilePath = MacroResolver.Expand("%USERPROFILE%", user);
                var result = new ProfileAccessManager().ApplySpecialSettingsToEnsureAccountUsability(user.UserSid, profilePath);
                foreach (var change in result.Changes)
                {
                    FireAudit(change, AuditType.Normal);
                }
                foreach (var issue in result.Issues)
                {
                    FireAudit(issue, AuditType.Error);
                }
            }
            catch (Exception ex)
            {
                FireAudit("Failed to ensure account usability - " + ex.Message, AuditType.Error);
            }
        }

        /// <summary>
        /// The purge drops every rule for the user's SID on the directory; the Read, Write and
        /// Execute flags appear only in the audit text.
        /// </summary>
        private void ApplyDirectoryAccessRightAccountRemoval(GarmeVan.Common.Contracts.Service.DirectoryAccessRight directoryAccessRight)
        {
            var profilePath = MacroResolver.Expand("%USERPROFILE%", user);
            bool wellknownAuthenticatedUserAdded = false;

            try
            {
                var fullPath = MacroResolver.Expand(directoryAccessRight.Path, user);

                if (!Directory.Exists(fullPath))
                {
                    FireAudit("Failed to remove directory access rights of " + directoryAccessRight.Path + " -> Directory do(es) not exist.", AuditType.Normal);
                    return;
                }

                if (IsSubFolder(profilePath, fullPath))
                {
                    wellknownAuthenticatedUserAdded = true;
                }

                var directorySecurity = Directory.GetAccessControl(fullPath);

                DisabledInheritance(directorySecurity);

                directorySecurity.PurgeAccessRules(user.UserSid);

                FireAudit($"Removing Directory {fullPath} Read {directoryAccessRight.Read} Write {directoryAccessRight.Write} Execute {directoryAccessRight.Execute} access rights.", AuditType.Normal);

                Directory.SetAccessControl(fullPath, directorySecurity);
            }
            catch (Exception ex)
            {
                FireAudit($"Failed to remove directory access rights {directoryAccessRight.Path} Read {directoryAccessRight.Read} Write {directoryAccessRight.Write} Execute {directoryAccessRight.Execute} - {ex.Message}", AuditType.Error);
            }

            // After a purge inside the profile, the user gets Read, Write and Execute back on the
            // profile root.
            if(wellknownAuthenticatedUserAdded)
            {
                AddWellknownAuthenticatedUserReadExecute();
            }
        }

        /// <summary>
        /// Goes through ApplyDirectoryAccessRight with all flags true, so that call does not reach
        /// EnsureAccountUsability and the chain ends there.
        /// </summary>
        private void AddWellknownAuthenticatedUserReadExecute()
        {
            var dar = new GarmeVan.Common.Contracts.Service.DirectoryAccessRight();
            dar.Path = "%USERPROFILE%";
            dar.Execute = true;
            dar.Read = true;
            dar.Write = true;
            ApplyDirectoryAccessRight(dar);
        }
		
		/// <summary>
		/// Trailing separators are trimmed and case is ignored. For example, parent "C:\Users\a\"
		/// and child "C:\Users\ab" give "C:\Users\a" and "C:\Users\ab", which are neither equal nor
		/// prefixed by "C:\Users\a\", so the result is false.
		/// </summary>
		internal static bool IsSubFolder(string parentPath, string childPath)
		{
			if (string.IsNullOrWhiteSpace(parentPath) || string.IsNullOrWhiteSpace(childPath))
				return false;

			var parentFullpath = Path.GetFullPath(parentPath).TrimEnd(new [] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar});
			var childFullpath = Path.GetFullPath(childPath).TrimEnd(new [] {Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar});

			// Appending the separator before StartsWith keeps a sibling whose name merely begins
			// with the parent's name from matching.
			return string.Equals(parentFullpath, childFullpath, StringComparison.InvariantCultureIgnoreCase)
				|| childFullpath.StartsWith(parentFullpath + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase);
		}

        /// <summary>
        /// Returns false when the rules are already canonical or the rebuilt list differs in size.
        /// Returns true after writing the reordered DACL back into the given descriptor.
        /// </summary>
        internal static bool DisabledInheritance(NativeObjectSecurity securityDescriptor)
        {
            if (securityDescriptor == null) throw new System.ArgumentNullException("securityDescriptor");
            if (securityDescriptor.AreAccessRulesCanonical)
                return false;

            // The rebuild round-trips only the access section through SDDL, so owner and group are
            // not touched.
            RawSecurityDescriptor sd = new RawSecurityDescriptor(securityDescriptor.GetSecurityDescriptorSddlForm(AccessControlSections.Access));
            var localDeniedAces = new List<CommonAce>();
            var inheritedDeniedAces = new List<CommonAce>();
            var inheritedAllowedAces = new List<CommonAce>();
            var localAllowedAces = new List<CommonAce>();
            var nonLocalCallbackAces = new List<CommonAce>();
            foreach (CommonAce ace in sd.DiscretionaryAcl)
            {
                // Inherited ACEs of any type go into inheritedAllowedAces and therefore end up
                // last.
                if ((ace.AceFlags & AceFlags.Inherited) == AceFlags.Inherited)
                {
                    inheritedAllowedAces.Add(ace);
                    continue;
                }

                {
                    switch (ace.AceType)
                    {
                        case AceType.AccessAllowed:
                            localAllowedAces.Add(ace);
                            continue;
                        case AceType.AccessDenied:
                            localDeniedAces.Add(ace);
                            continue;
                        case AceType.AccessAllowedObject:
                            nonLocalCallbackAces.Add(ace);
                            continue;
                        // AccessDeniedObject breaks out of the switch into inheritedDeniedAces.
                        // Any other type hits default and is not kept.
                        case AceType.AccessDeniedObject:
                            break;

                        default:
                            continue;
                    }
                    inheritedDeniedAces.Add(ace);
                }
            }

            int aceIndex = 0;
            // The new order is local denied, object denied, local allowed, object allowed, then
            // inherited.
            RawAcl newDacl = new RawAcl(sd.DiscretionaryAcl.Revision, sd.DiscretionaryAcl.Count);
            localDeniedAces.ForEach(ace => newDacl.InsertAce(aceIndex++, ace));
            inheritedDeniedAces.ForEach(ace => newDacl.InsertAce(aceIndex++, ace));
            localAllowedAces.ForEach(ace => newDacl.InsertAce(aceIndex++, ace));
            nonLocalCallbackAces.ForEach(ace => newDacl.InsertAce(aceIndex++, ace));
            inheritedAllowedAces.ForEach(ace => newDacl.InsertAce(aceIndex++, ace));
            // If the default case dropped any ACE, the counts differ and the descriptor is
            // returned unchanged.
            if (aceIndex != sd.DiscretionaryAcl.Count)
                return false;

            sd.DiscretionaryAcl = newDacl;
            securityDescriptor.SetSecurityDescriptorSddlForm(sd.GetSddlForm(AccessControlSections.Access), AccessControlSections.Access);
            return true;
        }

        internal static void RemoveIfAccess(DirectorySecurity directorySecurity, FileSystemAccessRule rule)
        {
            // RemoveAccessRuleAll clears every rule for the same SID and allow or deny type,
            // whatever its rights. A null or empty rule is skipped.
            if(rule != null && rule.FileSystemRights != 0)
                directorySecurity.RemoveAccessRuleAll(rule);
        }

        internal static void AddIfLeastAccess(DirectorySecurity directorySecurity, FileSystemAccessRule rule)
        {
            if(rule != null && rule.FileSystemRights != 0)
                directorySecurity.AddAccessRule(rule);
        }

        /// <summary>
        /// Lets rights be combined with | from flags. For example, Option(false, Read) yields 0,
        /// which adds nothing to the mask.
        /// </summary>
        internal static FileSystemRights Option(bool option, FileSystemRights right)
        {
            if (option)
                return right;
            return default(FileSystemRights);
        }
    }
}
