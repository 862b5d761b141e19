/*
 * Manages user accounts through a PrincipalContext obtained from a UserInfo: creating accounts,
 * changing or resetting passwords, reading or setting display names and checking whether an
 * account exists. Each method that reads or changes an account first finds it by SAM account name
 * through GetUser and disposes what it gets back. Static helpers read a user's profile path from
 * the machine's ProfileList registry key and delete a profile folder tree through cmd. Dispose
 * disposes the shared PrincipalContext, and the account methods cannot be used after that.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.Security.Principal;
using GarmeVan.Common.User;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System.Security.AccessControl;
using Vanara.PInvoke;
using static Vanara.PInvoke.Kernel32;
using static Vanara.PInvoke.AdvApi32;
using static Vanara.PInvoke.UserEnv;
using static Vanara.PInvoke.Shell32;

namespace GarmeVan.Common.Security
{
    public class DomainPrincipalContext : IDisposable
    {
        /// <summary>
        /// Created in the constructor from the UserInfo and disposed by Dispose; every account
        /// lookup in this class runs against it.
        /// </summary>
        private readonly PrincipalContext principalContext;

        public DomainPrincipalContext(UserInfo userInfo)
        {
            principalContext = userInfo.GetPrincipalContext();
        }

        public PrincipalContext PrincipalContext => principalContext;

        public void Dispose()
        {
            PrincipalContext.Dispose();
        }

        /// <summary>
        /// Throws if an account with the same SAM name already exists. The new account is created
        /// enabled and saved before the group is touched, so it exists in the store by the time it
        /// is added as a member.
        /// </summary>
        public void CreateUser(string userName, string password, string description)
        {
            using (UserPrincipal user = GetUser(userName))
            {
                if (user != null) throw new InvalidOperationException("User with same Name already exists");
                using (var newUser = new UserPrincipal(PrincipalContext, userName, password, true))
                {
                    newUser.PasswordNeverExpires = true;
                    newUser.UserCannotChangePassword = true;
                    newUser.Description = description;
                    newUser.Save();
                    // The group is found by SID, not by name, so the lookup does not depend on the
                    // group's display name on this machine.
                    using (var group = GroupPrincipal.FindByIdentity(PrincipalContext, IdentityType.Sid, @"S-1-5-32-545"))
                    {
                        group.Members.Add(newUser);
                        group.Save();
                    }
                }
            }
        }

        /// <summary>
        /// UserCannotChangePassword is cleared and saved first so ChangePassword can run;
        /// CreateUser sets this flag on the accounts it creates. The finally block writes back the
        /// old flag and saves again, even when the old password is wrong or the new one is
        /// rejected.
        /// </summary>
        public void ChangePassword(string userName, string password, string newPassword)
        {
            using (UserPrincipal user = GetUser(userName))
            {
                if (user == null) throw new InvalidOperationException("User with Name does not exists");

                var userCannotChangePassword = user.UserCannotChangePassword;
                user.UserCannotChangePassword = false;
                user.Save();
                try
                {
                    user.ChangePassword(password, newPassword);
                }
                finally
                {
                    user.UserCannotChangePassword = userCannotChangePassword;
                    user.Save();
                }
            }
        }

        /// <summary>
        /// Resets the password without knowing the old one. It clears and then restores
        /// UserCannotChangePassword in the same way as ChangePassword.
        /// </summary>
        public void SetPassword(string userName, string newPassword)
        {
            using (UserPrincipal user = GetUser(userName))
            {
                if (user == null) throw new InvalidOperationException("User with Name does not exists");

                var userCannotChangePassword = user.UserCannotChangePassword;
                user.UserCannotChangePassword = false;
                user.Save();
                try
                {
                    user.SetPassword(newPassword);
                }
                finally
                {
                    user.UserCannotChangePassword = userCannotChangePassword;
                    user.Save();
                }
            }
        }

        public void ChangeDisplayName(string userName, string newDisplayName)
        {
            using (UserPrincipal user = GetUser(userName))
            {
                if (user == null) throw new InvalidOperationException("User with Name does not exists");

                user.DisplayName = newDisplayName;
                user.Save();
            }
        }

        /// <summary>
        /// Logs on with the given credentials and loads that user's profile. It does not use this
        /// instance's PrincipalContext, and the caller must dispose the returned object.
        /// </summary>
        public ImpersonatedUserAccess GetImpersonatedAccess(UserCredentials userCredentials)
        {
            return new ImpersonatedUserAccess(userCredentials.UserName, userCredentials.Password, userCredentials.Domain);
        }

        public string GetDisplayName(string userName)
        {
            using (UserPrincipal user = GetUser(userName))
            {
                if (user != null) return user.DisplayName;
                throw new InvalidOperationException("User with Name does not exists");
            }
        }

        /// <summary>
        /// Clears the given flags with AND NOT; for example, Hidden|ReadOnly|Archive with Hidden
        /// removed leaves ReadOnly|Archive.
        /// </summary>
        private static FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        /// <summary>
        /// deletes folder using the "rd" command line (windows prompt)
        /// </summary>
        private static void RemoveFolder(string sFoldername)
        {
            // rd /s /q removes the whole tree without prompting, and the quotes keep paths with
            // spaces intact. The call blocks until cmd exits and never reads its exit code, so a
            // removal that fails is not reported here.
            var oProcessStartInfo = new ProcessStartInfo();
            oProcessStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            oProcessStartInfo.FileName = "cmd";
            oProcessStartInfo.Arguments = "/c rd /s /q \"" + sFoldername + "\"";
            using (Process oProcess = new Process())
            {
                oProcess.StartInfo = oProcessStartInfo;
                oProcess.Start();
                oProcess.WaitForExit();
            }
        }

        /// <summary>
        /// Deletes a profile folder and all of its content(protected filesystem as well)
        /// </summary>
        public static void DeleteProfileFolder(DirectoryInfo baseDir)
        {
            // A folder that does not exist is not an error.
            if (!baseDir.Exists) return;
            //now try to delete protected folders and files (Like ntuser.dat file and appdata folder for windows 10)
            var subFolders = Directory.EnumerateDirectories(baseDir.ToString(), "*.*", SearchOption.TopDirectoryOnly);
            // Both enumerations cover the top level only. Subfolders go to rd, which removes them
            // recursively, and top-level files are deleted one by one.
            var files = Directory.EnumerateFiles(baseDir.ToString(), "*.*", SearchOption.TopDirectoryOnly);
            foreach (var sFolder in subFolders)
            {
                RemoveFolder(sFolder);
            }
            foreach (var sFile in files)
            {
                FileAttributes attributes = File.GetAttributes(sFile);
                // Only files flagged Hidden or ReadOnly get their attributes rewritten. Setting
                // Normal clears every flag, so File.Delete is not refused for a read-only file.
                if ((attributes & (FileAttributes.Hidden | FileAttributes.ReadOnly)) != 0)
                {
                    // Make the file RW
                    attributes = RemoveAttribute(attributes, FileAttributes.Hidden);
                    File.SetAttributes(sFile, attributes);
                    File.SetAttributes(sFile, FileAttributes.Normal);
                }
                File.Delete(sFile);
            }
            //finally delete the base dir
            RemoveFolder(baseDir.ToString());
        }

        public bool IsUserExisting(string userName)
        {
            using (UserPrincipal user = GetUser(userName))
            {
                return (user != null);
            }
        }

        /// <summary>
        /// Returns null when nothing matches, or when the match is not a user (for example a
        /// group), because of the as cast. The caller owns the result and must dispose it.
        /// </summary>
        public UserPrincipal GetUser(string userName)
        {
            return Principal.FindByIdentity(PrincipalContext, IdentityType.SamAccountName, userName) as UserPrincipal;
        }

        /// <summary>
        /// Get the users profile directory from the registry profile list
        /// </summary>
        public static string GetUserProfileDirectory(UserPrincipal user)
        {
            string sid = null, REGISTRY_USER_KEY_RAW = null;
            RegistryKey profileKey = null;
            try
            {
                // Any exception, including the one from a null user, ends in the catch and yields
                // null. OpenSubKey with one argument opens the key read-only.
                sid = user.Sid.Value;
                REGISTRY_USER_KEY_RAW = @"SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList\\" + sid;
                profileKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(REGISTRY_USER_KEY_RAW);
                if (profileKey == null) return null;
                // Returns null when the key exists but ProfileImagePath is missing or is not a
                // string.
                return profileKey.GetValue("ProfileImagePath") as string;
            }
            catch { return null; }
            finally
            {
                profileKey?.Dispose();
            }
        }
    }
}
