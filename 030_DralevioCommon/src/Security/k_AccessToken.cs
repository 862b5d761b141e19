using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

using Dralevio.Common.Win32Api;

namespace Dralevio.Common.Security
{
    /// <summary>Access rights asked for when a token is opened.</summary>
    [Flags]
    public enum e_TokenAccess : uint
    {
        AssignPrimary = 0x0001,
        Duplicate = 0x0002,
        Impersonate = 0x0004,
        Query = 0x0008,
        AllAccess = 0xF01FF
    }

    /// <summary>
    /// A Windows access token: of this process or of a user logged on with a password.
    /// </summary>
    public class k_AccessToken : IDisposable
    {
        private IntPtr mk_Handle;

        public k_AccessToken(IntPtr ak_Handle)
        {
            mk_Handle = ak_Handle;
        }

        public static k_AccessToken OpenCurrent(e_TokenAccess ae_Access)
        {
            if (!Advapi32Lib.OpenProcessToken(Process.GetCurrentProcess().Handle, (uint)ae_Access, out IntPtr lk_Handle))
                throw new Win32Exception();
            return new k_AccessToken(lk_Handle);
        }

        public static k_AccessToken OpenForUser(string as_User, string as_Domain, string as_Password)
        {
            if (!Advapi32Lib.LogonUser(as_User, as_Domain, as_Password, Advapi32Lib.LOGON32_LOGON_INTERACTIVE, Advapi32Lib.LOGON32_PROVIDER_DEFAULT, out IntPtr lk_Handle))
                throw new Win32Exception();
            return new k_AccessToken(lk_Handle);
        }

        /// <summary>The token's user.</summary>
        public SecurityIdentifier User
        {
            get
            {
                Advapi32Lib.GetTokenInformation(mk_Handle, Advapi32Lib.TokenUser, IntPtr.Zero, 0, out int li_Length);
                IntPtr lk_Buffer = Marshal.AllocHGlobal(li_Length);
                try
                {
                    if (!Advapi32Lib.GetTokenInformation(mk_Handle, Advapi32Lib.TokenUser, lk_Buffer, li_Length, out li_Length))
                        throw new Win32Exception();
                    // TOKEN_USER starts with the SID_AND_ATTRIBUTES of the user, whose first field is the SID pointer.
                    return new SecurityIdentifier(Marshal.ReadIntPtr(lk_Buffer));
                }
                finally
                {
                    Marshal.FreeHGlobal(lk_Buffer);
                }
            }
        }

        /// <summary>The temporary folder of the token's user.</summary>
        public string GetUserTempPath()
        {
            var lk_Path = new StringBuilder(1024);
            if (!Advapi32Lib.ExpandEnvironmentStringsForUser(mk_Handle, "%TEMP%", lk_Path, lk_Path.Capacity))
                throw new Win32Exception();
            return lk_Path.ToString();
        }

        public static explicit operator IntPtr(k_AccessToken ak_Token)
        {
            return ak_Token.mk_Handle;
        }

        public void Dispose()
        {
            if (mk_Handle != IntPtr.Zero)
            {
                Kernel32Lib.CloseHandle(mk_Handle);
                mk_Handle = IntPtr.Zero;
            }
        }
    }
}
