/*
 * Loads a user's profile for an access token and owns the resulting profile handle, unloading that
 * profile when the handle is released.
 */
using System;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;

using Dralevio.Common.Security;
using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Security
{
    public class UserProfileHandle : CriticalHandleNullIsInvalid
    {
        private k_AccessToken token;

        public UserProfileHandle(k_AccessToken token)
        {
            if (token == null)
            {
                throw new ArgumentNullException("token");
            }

            NTAccount ntAccount = (NTAccount)token.User.Translate(typeof(NTAccount));
            UserEnvLib.PROFILEINFO profileInfo = new UserEnvLib.PROFILEINFO();
            profileInfo.lpUserName = ntAccount.ToString();
            profileInfo.dwFlags = UserEnvLib.PI_NOUI;

            if (!UserEnvLib.LoadUserProfile((IntPtr)token, profileInfo))
            {
                throw new Win32Exception();
            }

            handle = profileInfo.hProfile;
            // The token is kept because unloading needs the same token that loaded the profile.
            this.token = token;
        }

        #region Method: ReleaseHandle
        protected override bool ReleaseHandle()
        {
            if (IsInvalid)
                return true;

            return UserEnvLib.UnloadUserProfile((IntPtr)token, handle);
        }
        #endregion
    }
}
