// Stand-in for the Vanara.PInvoke.User32 package (not served by NuGet here): user32.dll functions,
// structures and constants that GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        private const string Lib = "user32.dll";

        public static readonly ResourceId IDC_ARROW = 32512;

        public delegate IntPtr WindowProc(HWND hwnd, uint uMsg, IntPtr wParam, IntPtr lParam);
        public delegate IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam);
        public delegate void WinEventProc(HWINEVENTHOOK hWinEventHook, EventConstant winEvent, HWND hwnd, ObjectIdentifier idObject, int idChild, uint idEventThread, uint dwmsEventTime);
        public delegate bool EnumWindowsProc(HWND hwnd, IntPtr lParam);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeHWND CreateWindowEx(WindowStylesEx dwExStyle, string lpClassName, string lpWindowName, WindowStyles dwStyle, int X, int Y, int nWidth, int nHeight, HWND hWndParent, HMENU hMenu, HINSTANCE hInstance, IntPtr lpParam);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr DefWindowProc(HWND hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Kernel32.ATOM RegisterClassEx(in WNDCLASSEX lpwcx);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeHCURSOR LoadCursor(HINSTANCE hInstance, ResourceId lpCursorName);

        public static int SetWindowLong(HWND hWnd, WindowLongFlags nIndex, int dwNewLong) => IntPtr.Size == 4 ? SetWindowLong32(hWnd, nIndex, dwNewLong) : (int)SetWindowLongPtr64(hWnd, nIndex, (IntPtr)dwNewLong);

        public static IntPtr SetWindowLong(HWND hWnd, WindowLongFlags nIndex, IntPtr dwNewLong) => IntPtr.Size == 4 ? (IntPtr)SetWindowLong32(hWnd, nIndex, dwNewLong.ToInt32()) : SetWindowLongPtr64(hWnd, nIndex, dwNewLong);

        [DllImport(Lib, SetLastError = true, EntryPoint = "SetWindowLongW")]
        private static extern int SetWindowLong32(HWND hWnd, WindowLongFlags nIndex, int dwNewLong);

        [DllImport(Lib, SetLastError = true, EntryPoint = "SetWindowLongPtrW")]
        private static extern IntPtr SetWindowLongPtr64(HWND hWnd, WindowLongFlags nIndex, IntPtr dwNewLong);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(HWND hWnd, HWND hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        [DllImport(Lib, SetLastError = true)]
        public static extern HWND GetWindow(HWND hWnd, GetWindowCmd uCmd);

        [DllImport(Lib)]
        public static extern HWND GetDesktopWindow();

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern HWND FindWindow(string lpClassName, string lpWindowName);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern HWND FindWindowEx(HWND hWndParent, HWND hWndChildAfter, string lpszClass, string lpszWindow);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ShowWindow(HWND hWnd, ShowWindowCommand nCmdShow);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SendMessage(HWND hWnd, WindowMessage msg, IntPtr wParam = default, IntPtr lParam = default);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PostMessage(HWND hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SendNotifyMessage(HWND hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern uint RegisterWindowMessage(string lpString);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeWindowMessageFilterEx(HWND hwnd, uint message, MessageFilterExAction action, ref CHANGEFILTERSTRUCT pChangeFilterStruct);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SystemParametersInfo(SPI uiAction, uint uiParam, ref MINIMIZEDMETRICS pvParam, uint fWinIni);

        public static bool SystemParametersInfo(SPI uiAction, out MINIMIZEDMETRICS value)
        {
            value = new MINIMIZEDMETRICS { cbSize = (uint)Marshal.SizeOf<MINIMIZEDMETRICS>() };
            return SystemParametersInfo(uiAction, value.cbSize, ref value, 0);
        }

        public static bool SystemParametersInfo(SPI uiAction, ref MINIMIZEDMETRICS value, bool updateUserProfile)
        {
            value.cbSize = (uint)Marshal.SizeOf<MINIMIZEDMETRICS>();
            return SystemParametersInfo(uiAction, value.cbSize, ref value, updateUserProfile ? 3u : 0u);
        }

        [DllImport(Lib, SetLastError = true)]
        public static extern HWINEVENTHOOK SetWinEventHook(EventConstant eventMin, EventConstant eventMax, HINSTANCE hmodWinEventProc, WinEventProc pfnWinEventProc, uint idProcess, uint idThread, WINEVENT dwFlags);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWinEvent(HWINEVENTHOOK hWinEventHook);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int InternalGetWindowText(HWND hWnd, StringBuilder pString, int cchMaxCount);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeHHOOK SetWindowsHookEx(HookType idHook, HookProc lpfn, HINSTANCE hmod, int dwThreadId);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport(Lib, SetLastError = true)]
        public static extern IntPtr CallNextHookEx(SafeHHOOK hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WNDCLASSEX
        {
            public uint cbSize;
            public WindowClassStyles style;
            [MarshalAs(UnmanagedType.FunctionPtr)] public WindowProc lpfnWndProc;
            public int cbClsExtra;
            public int cbWndExtra;
            public HINSTANCE hInstance;
            public HICON hIcon;
            public HCURSOR hCursor;
            public HBRUSH hbrBackground;
            public string lpszMenuName;
            public string lpszClassName;
            public HICON hIconSm;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPOS
        {
            public HWND hwnd;
            public HWND hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public SetWindowPosFlags flags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct CHANGEFILTERSTRUCT
        {
            public uint cbSize;
            public uint ExtStatus;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct MINIMIZEDMETRICS
        {
            public uint cbSize;
            public int iWidth;
            public int iHorzGap;
            public int iVertGap;
            public ARW iArrange;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWINEVENTHOOK
        {
            private readonly IntPtr handle;
            public HWINEVENTHOOK(IntPtr preexistingHandle) => handle = preexistingHandle;
            public bool IsNull => handle == IntPtr.Zero;
            public IntPtr DangerousGetHandle() => handle;
            public static explicit operator HWINEVENTHOOK(IntPtr h) => new HWINEVENTHOOK(h);
            public static bool operator ==(HWINEVENTHOOK a, HWINEVENTHOOK b) => a.handle == b.handle;
            public static bool operator !=(HWINEVENTHOOK a, HWINEVENTHOOK b) => a.handle != b.handle;
            public override bool Equals(object obj) => obj is HWINEVENTHOOK h && h.handle == handle;
            public override int GetHashCode() => handle.GetHashCode();
        }

        /// <summary>A window handle that is destroyed with DestroyWindow.</summary>
        public class SafeHWND : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeHWND() : base(true) { }
            public SafeHWND(IntPtr preexistingHandle, bool ownsHandle = true) : base(ownsHandle) => SetHandle(preexistingHandle);
            public static implicit operator HWND(SafeHWND h) => h.handle;
            public bool IsNull => handle == IntPtr.Zero;
            protected override bool ReleaseHandle() => DestroyWindow(handle);
        }

        /// <summary>A hook handle that is released with UnhookWindowsHookEx.</summary>
        public class SafeHHOOK : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeHHOOK() : base(true) { }
            public SafeHHOOK(IntPtr preexistingHandle, bool ownsHandle = true) : base(ownsHandle) => SetHandle(preexistingHandle);
            protected override bool ReleaseHandle() => UnhookWindowsHookEx(handle);
        }

        /// <summary>A cursor handle loaded by LoadCursor (shared: not released).</summary>
        public class SafeHCURSOR : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeHCURSOR() : base(false) { }
            public static implicit operator HCURSOR(SafeHCURSOR h) => h.handle;
            protected override bool ReleaseHandle() => true;
        }

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyWindow(IntPtr hWnd);

        public enum WindowMessage : uint
        {
            WM_KEYDOWN = 0x0100,
            WM_KEYUP = 0x0101,
            WM_SYSKEYDOWN = 0x0104,
            WM_SYSKEYUP = 0x0105,
            WM_LBUTTONDOWN = 0x0201,
            WM_LBUTTONUP = 0x0202,
            WM_NULL = 0x0000,
            WM_CLOSE = 0x0010,
            WM_QUIT = 0x0012,
            WM_ACTIVATEAPP = 0x001C,
            WM_MOUSEACTIVATE = 0x0021,
            WM_WINDOWPOSCHANGING = 0x0046,
            WM_NCACTIVATE = 0x0086,
            WM_ACTIVATE = 0x0006,
            WM_SYSCOMMAND = 0x0112,
            WM_COMMAND = 0x0111,
            WM_SETTINGCHANGE = 0x001A,
        }

        public enum HookType
        {
            WH_KEYBOARD_LL = 13,
            WH_MOUSE_LL = 14,
        }

        [Flags]
        public enum WindowStyles : uint
        {
            WS_POPUP = 0x80000000,
            WS_CHILD = 0x40000000,
            WS_VISIBLE = 0x10000000,
        }

        [Flags]
        public enum WindowStylesEx : uint
        {
            WS_EX_TOOLWINDOW = 0x00000080,
            WS_EX_DLGMODALFRAME = 0x00000001,
            WS_EX_TOPMOST = 0x00000008,
            WS_EX_WINDOWEDGE = 0x00000100,
            WS_EX_CLIENTEDGE = 0x00000200,
            WS_EX_APPWINDOW = 0x00040000,
            WS_EX_NOACTIVATE = 0x08000000,
            WS_EX_OVERLAPPEDWINDOW = WS_EX_WINDOWEDGE | WS_EX_CLIENTEDGE,
            WS_EX_LAYERED = 0x00080000,
            WS_EX_TRANSPARENT = 0x00000020,
        }

        [Flags]
        public enum WindowClassStyles : uint
        {
            CS_VREDRAW = 0x0001,
            CS_HREDRAW = 0x0002,
        }

        public enum WindowLongFlags
        {
            GWL_USERDATA = -21,
            GWLP_HWNDPARENT = -8,
            GWL_EXSTYLE = -20,
            GWL_STYLE = -16,
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            SWP_NOSIZE = 0x0001,
            SWP_NOMOVE = 0x0002,
            SWP_NOACTIVATE = 0x0010,
            SWP_NOZORDER = 0x0004,
            SWP_NOREDRAW = 0x0008,
            SWP_NOOWNERZORDER = 0x0200,
            SWP_ASYNCWINDOWPOS = 0x4000,
            SWP_NOSENDCHANGING = 0x0400,
            SWP_DEFERERASE = 0x2000,
        }

        public enum GetWindowCmd : uint
        {
            GW_HWNDPREV = 3,
            GW_OWNER = 4,
        }

        public enum MessageFilterExAction : uint
        {
            MSGFLT_ALLOW = 1,
            MSGF_ALLOW = MSGFLT_ALLOW,
        }

        public enum SPI : uint
        {
            SPI_SETSCREENREADER = 0x0047,
            SPI_SETWORKAREA = 0x002F,
            SPI_GETMINIMIZEDMETRICS = 0x002B,
            SPI_SETMINIMIZEDMETRICS = 0x002C,
            SPI_GETFILTERKEYS = 0x0032,
            SPI_SETFILTERKEYS = 0x0033,
            SPI_GETTOGGLEKEYS = 0x0034,
            SPI_SETTOGGLEKEYS = 0x0035,
            SPI_GETMOUSEKEYS = 0x0036,
            SPI_SETMOUSEKEYS = 0x0037,
            SPI_GETSTICKYKEYS = 0x003A,
            SPI_SETSTICKYKEYS = 0x003B,
            SPI_GETHIGHCONTRAST = 0x0042,
            SPI_SETHIGHCONTRAST = 0x0043,
        }

        [Flags]
        public enum ARW
        {
            ARW_HIDE = 0x0008,
        }

        public enum EventConstant : uint
        {
            EVENT_SYSTEM_ALERT = 0x0002,
            EVENT_OBJECT_CREATE = 0x8000,
            EVENT_OBJECT_SHOW = 0x8002,
            EVENT_SYSTEM_FOREGROUND = 0x0003,
            EVENT_SYSTEM_MOVESIZEEND = 0x000B,
            EVENT_SYSTEM_MINIMIZESTART = 0x0016,
            EVENT_SYSTEM_MINIMIZEEND = 0x0017,
            EVENT_OBJECT_DESTROY = 0x8001,
            EVENT_OBJECT_HIDE = 0x8003,
            EVENT_OBJECT_LOCATIONCHANGE = 0x800B,
            EVENT_OBJECT_NAMECHANGE = 0x800C,
        }

        public enum ObjectIdentifier
        {
            OBJID_WINDOW = 0,
        }

        [Flags]
        public enum WINEVENT : uint
        {
            WINEVENT_OUTOFCONTEXT = 0,
        }
    }
}
