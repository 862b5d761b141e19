// Stand-in for the Vanara.PInvoke.User32 package (not served by NuGet here): the window functions
// GarmeVan.Windows (049) and the watchdog's process killer (043) call, declared with DllImport as the
// real wrapper does. On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumChildWindows(HWND hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport(Lib, SetLastError = true)]
        public static extern uint GetWindowThreadProcessId(HWND hWnd, out uint lpdwProcessId);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindow(HWND hWnd);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowVisible(HWND hWnd);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsWindowEnabled(HWND hWnd);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnableWindow(HWND hWnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsIconic(HWND hWnd);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool IsZoomed(HWND hWnd);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindowAsync(HWND hWnd, ShowWindowCommand nCmdShow);

        [DllImport(Lib, SetLastError = true)]
        public static extern int GetWindowLong(HWND hWnd, WindowLongFlags nIndex);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HWND hWnd, out RECT lpRect);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetClientRect(HWND hWnd, ref RECT lpRect);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ClientToScreen(HWND hWnd, ref POINT lpPoint);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ScreenToClient(HWND hWnd, ref POINT lpPoint);

        [DllImport(Lib, SetLastError = true)]
        public static extern HWND GetParent(HWND hWnd);

        [DllImport(Lib)]
        public static extern HWND GetAncestor(HWND hwnd, GetAncestorFlag gaFlags);

        [DllImport(Lib, SetLastError = true)]
        public static extern int GetDlgCtrlID(HWND hWnd);

        [DllImport(Lib)]
        public static extern HWND GetFocus();

        [DllImport(Lib)]
        public static extern HWND GetForegroundWindow();

        [DllImport(Lib)]
        public static extern HWND WindowFromPoint(System.Drawing.Point Point);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, [MarshalAs(UnmanagedType.Bool)] bool fAttach);

        [DllImport(Lib)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SwitchToThisWindow(HWND hwnd, [MarshalAs(UnmanagedType.Bool)] bool fUnknown);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HWND hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessageTimeout(HWND hWnd, uint Msg, IntPtr wParam, IntPtr lParam, SMTO fuFlags, uint uTimeout, ref IntPtr lpdwResult);

        [DllImport(Lib, SetLastError = true, EntryPoint = "GetClassLongPtrW")]
        public static extern IntPtr GetClassLong(HWND hWnd, int nIndex);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern HICON LoadIcon(HINSTANCE hInstance, IntPtr lpIconName);

        public enum GetAncestorFlag
        {
            GA_PARENT = 1,
            GA_ROOT = 2,
            GA_ROOTOWNER = 3,
        }

        [Flags]
        public enum SMTO
        {
            SMTO_NORMAL = 0x0,
            SMTO_BLOCK = 0x1,
            SMTO_ABORTIFHUNG = 0x2,
            SMTO_NOTIMEOUTIFNOTHUNG = 0x8,
            SMTO_ERRORONEXIT = 0x20,
        }

        public enum SysCommand
        {
            SC_MINIMIZE = 0xF020,
            SC_MAXIMIZE = 0xF030,
            SC_CLOSE = 0xF060,
        }
    }
}
