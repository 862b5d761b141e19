/*
 * Holds a Windows user's token together with that user's loaded profile, so callers can reach the
 * user's registry hive through UserRegistry and pass the token to APIs through UserToken. The
 * credential constructor logs on interactively, duplicates the logon token and loads the profile.
 * The WindowsIdentity constructor and derived classes duplicate an existing token instead. Both
 * paths call RevertToSelf first, and Dispose must run afterwards to unload the profile and release
 * the tokens.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Principal;
using Vanara.PInvoke;
using static Vanara.PInvoke.AdvApi32;
using static Vanara.PInvoke.UserEnv;

namespace GarmeVan.Common.Security
{
    public class ImpersonatedUserAccess : IDisposable
    {
        private readonly string domain;
        private readonly string password;
        private readonly string userName;
        /// <summary>
        /// Filled by LoadUserProfile. Its hProfile is the root of the user's hive, which
        /// UserRegistry and Dispose both depend on.
        /// </summary>
        private PROFILEINFO profileInfo;
        private SafeHTOKEN impersonationToken;
        /// <summary>
        /// Set only by the credential path; UserToken returns it when it is present.
        /// </summary>
        private SafeHTOKEN logonToken;
        private Microsoft.Win32.RegistryKey userKey;
        /// <summary>
        /// Wraps hProfile with ownsHandle false, so the hive handle is released by
        /// UnloadUserProfile and not by this wrapper.
        /// </summary>
        private Microsoft.Win32.SafeHandles.SafeRegistryHandle userKeyHandle;
        private SecurityIdentifier userSid;

        public ImpersonatedUserAccess(string userName, string password, string domain)
        {
            this.userName = userName;
            this.password = password;
            this.domain = domain;
            Impersonate();
        }

        /// <summary>
        /// Lets derived classes obtain a token themselves and then call
        /// Impersonate(WindowsIdentity).
        /// </summary>
        protected ImpersonatedUserAccess()
        {
        }

        public ImpersonatedUserAccess(WindowsIdentity identity)
        {
            Impersonate(identity);
        }

        /// <summary>
        /// Duplicates the identity's token and loads the profile under identity.Name. If
        /// RevertToSelf fails, the method returns with no token or profile. Any exception that is
        /// not a Win32Exception is rewrapped as one, so callers see a single exception type.
        /// </summary>
        protected void Impersonate(WindowsIdentity identity)
        {
            try
            {
                if (RevertToSelf())
                {
                    if (DuplicateToken(identity.Token, SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, out impersonationToken))
                    {
                        UserSid = identity.User;
                        profileInfo = new PROFILEINFO(identity.Name, false);
                        if (!LoadUserProfile(impersonationToken, ref profileInfo))
                        {
                            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                        }

                        // A null hive handle also counts as failure, because UserRegistry and
                        // Dispose need it.
                        if (profileInfo.hProfile.IsNull)
                        {
                            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                        }
                    }
                    else
                    {
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception w32Exp)
            {
                throw w32Exp;
            }
            catch (Exception ex)
            {
                throw new System.ComponentModel.Win32Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// A null domain falls back to the machine name, so the account is resolved locally. The
        /// temporary WindowsIdentity is used only to read the SID and is disposed in finally, while
        /// both tokens stay open until Dispose.
        /// </summary>
        private void Impersonate()
        {
            WindowsIdentity identity = null;
            try
            {
                if (!RevertToSelf())
                {
                    return;
                }
                if (LogonUser(userName, domain ?? Environment.MachineName, password, LogonUserType.Interactive, LogonUserProvider.Default, out logonToken))
                {
                    if (DuplicateToken(logonToken, SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, out impersonationToken))
                    {
                        identity = new WindowsIdentity((IntPtr)impersonationToken.DangerousGetHandle());
							UserSid = identity.User;
							profileInfo = new PROFILEINFO(userName, false);
							if (!LoadUserProfile(impersonationToken, ref profileInfo))
							{
								throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
							}

							if (profileInfo.hProfile.IsNull)
							{
								throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
							}
						}
                    else
                    {
                        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                    }
                }
                else
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            catch (System.ComponentModel.Win32Exception w32Exp)
            {
                throw w32Exp;
            }
            catch (Exception ex)
            {
                throw new System.ComponentModel.Win32Exception(ex.Message, ex);
            }
            finally
            {
                identity?.Dispose();
            }
        }

        /// <summary>
        /// Built lazily from the profile's hive handle on first access and cached. Every later call
        /// returns the same key until Dispose closes it.
        /// </summary>
        public Microsoft.Win32.RegistryKey UserRegistry
        {
            get
            {
                if (userKey == null)
                {
                    userKeyHandle = new Microsoft.Win32.SafeHandles.SafeRegistryHandle(profileInfo.hProfile.DangerousGetHandle(), false);
                    userKey = Microsoft.Win32.RegistryKey.FromHandle(userKeyHandle);
                }
                return userKey;
            }
        }

        /// <summary>
        /// The handle stays owned by this object and becomes invalid after Dispose.
        /// </summary>
        public IntPtr UserToken
        {
            get
            {
                if (logonToken != null)
                {
                    return logonToken.DangerousGetHandle();
                }
                else
                {
                    return impersonationToken.DangerousGetHandle();
                }
            }
        }

        public SecurityIdentifier UserSid
        {
            get => userSid;
            private set => userSid = value;
        }

        /// <summary>
        /// The key over the hive is closed before UnloadUserProfile releases the hive, and the
        /// token that loaded the profile is still open while the unload runs.
        /// </summary>
        public virtual void Dispose()
        {
            userKey?.Dispose();
            userKeyHandle?.Dispose();
            UnloadUserProfile(impersonationToken, profileInfo.hProfile);
            impersonationToken?.Dispose();
            logonToken?.Dispose();
            logonToken = null;
        }
    }
}
