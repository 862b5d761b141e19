using System;
using System.Runtime.InteropServices;

namespace Dralevio.Common.Win32Api
{
    /// <summary>
    /// Declarations of the userenv.dll profile functions the library calls.
    /// </summary>
    public static partial class UserEnvLib
    {
        public const int PI_NOUI = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class PROFILEINFO
        {
            public int dwSize = Marshal.SizeOf(typeof(PROFILEINFO));
            public int dwFlags;
            public string lpUserName;
            public string lpProfilePath;
            public string lpDefaultPath;
            public string lpServerName;
            public string lpPolicyPath;
            public IntPtr hProfile;
        }

        [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LoadUserProfile(IntPtr hToken, [In, Out] PROFILEINFO lpProfileInfo);

        [DllImport("userenv.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnloadUserProfile(IntPtr hToken, IntPtr hProfile);
    }
}
