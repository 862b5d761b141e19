// Stand-in for the Vanara.PInvoke.Shell32 package (not served by NuGet here): the shell32.dll
// application-bar call the modules make, declared with DllImport as the real wrapper does.
// On Linux the call reaches no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class Shell32
    {
        [DllImport("shell32.dll")]
        public static extern UIntPtr SHAppBarMessage(ABM dwMessage, ref APPBARDATA pData);

        public enum ABM : uint
        {
            ABM_NEW = 0,
            ABM_REMOVE = 1,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public uint cbSize;
            public HWND hWnd;
            public uint uCallbackMessage;
            public uint uEdge;
            public RECT rc;
            public IntPtr lParam;
        }
    }
}
