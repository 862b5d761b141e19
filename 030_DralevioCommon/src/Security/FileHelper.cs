using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dralevio.Common
{
    /// <summary>Directories with explicit NTFS rights.</summary>
    public static class FileHelper
    {
        /// <summary>
        /// Creates the directory (if missing) and gives full control, inherited by files and subfolders, to the given
        /// user and to the Administrators group.
        /// </summary>
        public static void CreateDirectoryWithFullControlForCurrentUserAndAdministrators(string as_Path, SecurityIdentifier ak_User)
        {
            var lk_Directory = new DirectoryInfo(as_Path);
            if (!lk_Directory.Exists)
                lk_Directory.Create();

            DirectorySecurity lk_Security = lk_Directory.GetAccessControl();
            foreach (var lk_Sid in new[] { ak_User, new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null) })
            {
                lk_Security.AddAccessRule(new FileSystemAccessRule(lk_Sid, FileSystemRights.FullControl,
                    InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit, PropagationFlags.None, AccessControlType.Allow));
            }
            lk_Directory.SetAccessControl(lk_Security);
        }
    }
}
