/*
 * Grants or withdraws file-system rights for the well-known world SID (Everyone) on the patched
 * file. Apply runs the base step, then calls SetSecurity(true) to add three access rules. Revoke
 * runs the base step, then calls SetSecurity(false) to remove the same three rules. The rules are
 * rebuilt from the three flags each time, so the flags must be the same at apply and at revoke.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GarmeVan.Common.Security.Patcher
{
    /// <summary>
    /// No earlier ACL is saved, so undoing depends on removing exactly the rules that Apply added.
    /// </summary>
    public class SetAccessRightsPatchElement : FilePatchElement
    {
        /// <summary>
        /// A false flag still produces a rule, a Deny for that right; false is also the value left
        /// out of the JSON.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool HasReadAccess;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool HasWriteAccess;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool HasExecuteAccess;

        public override JObject Apply()
        {
            base.Apply();

            SetSecurity(true);

            // The empty object carries no data and only signals that a revoke is possible, because
            // Revoke rebuilds every rule from the flags.
            if (AllowRevoke)
                return JObject.FromObject(new { });
            else return null;
        }

        public override void Revoke(JObject backupData)
        {
            base.Revoke(backupData);

            SetSecurity(false);
        }

        public void SetSecurity(bool add)
        {
            if (add)
                logger.Verbose("Add" + transformedFilePath, null, LogType.GarmeVanGeneric);
            else logger.Verbose("Revoke" + transformedFilePath, null, LogType.GarmeVanGeneric);

            FileInfo fileInfo = new FileInfo(transformedFilePath);

            // Example: with only HasReadAccess true, Everyone gets Allow Read, Deny Write and Deny
            // ExecuteFile.
            SetSecurity(fileInfo, FileSystemRights.Read, HasReadAccess ? AccessControlType.Allow : AccessControlType.Deny, add);
            SetSecurity(fileInfo, FileSystemRights.Write, HasWriteAccess ? AccessControlType.Allow : AccessControlType.Deny, add);
            SetSecurity(fileInfo, FileSystemRights.ExecuteFile, HasExecuteAccess ? AccessControlType.Allow : AccessControlType.Deny, add);
        }

        /// <summary>
        /// Reads the file's current ACL, adds a rule for the world SID and writes the whole ACL
        /// back, so rules that were already there are kept.
        /// </summary>
        public static void AddSecurity(FileInfo fileInfo, FileSystemRights rights, AccessControlType controlType)
        {
            // Get a FileSecurity object that represents the  
            // current security settings. 
            FileSecurity fileSecurity = fileInfo.GetAccessControl();

            // Add the FileSystemAccessRule to the security settings.  
            fileSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), rights, controlType));

            // Set the new access settings.  
            fileInfo.SetAccessControl(fileSecurity);
        }

        public static void RemoveSecurity(FileInfo fileInfo, FileSystemRights rights, AccessControlType controlType)
        {
            // Get a FileSecurity object that represents the  
            // current security settings. 
            FileSecurity fileSecurity = fileInfo.GetAccessControl();

            // Remove the FileSystemAccessRule from the security settings.  
            fileSecurity.RemoveAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), rights, controlType));

            // Set the new access settings.  
            fileInfo.SetAccessControl(fileSecurity);
        }

        /// <summary>
        /// Shared by Apply and Revoke so that both build identical rules and differ only in whether
        /// they add or remove them.
        /// </summary>
        public static void SetSecurity(FileInfo fileInfo, FileSystemRights rights, AccessControlType controlType, bool addSecurity)
        {
            if (addSecurity)
                AddSecurity(fileInfo, rights, controlType);
            else RemoveSecurity(fileInfo, rights, controlType);
        }
    }
}
