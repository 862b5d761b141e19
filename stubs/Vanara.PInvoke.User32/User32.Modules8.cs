// Stand-in for the Vanara.PInvoke.User32 package (not served by NuGet here): GetGUIThreadInfo and its
// structure, declared with DllImport as the real wrapper does. On Linux the call reaches no Windows.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct GUITHREADINFO
        {
            public uint cbSize;
            public uint flags;
            public HWND hwndActive;
            public HWND hwndFocus;
            public HWND hwndCapture;
            public HWND hwndMenuOwner;
            public HWND hwndMoveSize;
            public HWND hwndCaret;
            public RECT rcCaret;
        }

        public static System.IntPtr SendMessage(HWND hWnd, WindowMessage msg, int wParam, int lParam) =>
            SendMessage(hWnd, msg, (System.IntPtr)wParam, (System.IntPtr)lParam);

        [DllImport("user32.dll", SetLastError = true, ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetGUIThreadInfo(uint idThread, ref GUITHREADINFO pgui);
    }
}
