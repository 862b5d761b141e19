// Stand-in for the Vanara.PInvoke.UserEnv package (not served by NuGet here): the userenv.dll
// functions and structures GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Vanara.PInvoke
{
    public static partial class UserEnv
    {
        private const string Lib = "userenv.dll";

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LoadUserProfile(HTOKEN hToken, ref PROFILEINFO lpProfileInfo);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnloadUserProfile(HTOKEN hToken, HANDLE hProfile);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ExpandEnvironmentStringsForUser(HTOKEN hToken, string lpSrc, StringBuilder lpDest, uint dwSize);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PROFILEINFO
        {
            public uint dwSize;
            public uint dwFlags;
            public string lpUserName;
            public string lpProfilePath;
            public string lpDefaultPath;
            public string lpServerName;
            public string lpPolicyPath;
            public HANDLE hProfile;

            /// <param name="userName">the user whose profile is loaded</param>
            /// <param name="allowUI">false: PI_NOUI, no error dialogs</param>
            public PROFILEINFO(string userName, bool allowUI)
            {
                this = default;
                dwSize = (uint)Marshal.SizeOf(typeof(PROFILEINFO));
                dwFlags = allowUI ? 0u : 1u;
                lpUserName = userName;
            }
        }
    }
}
