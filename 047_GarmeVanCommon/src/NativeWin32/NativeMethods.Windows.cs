using System;
using System.Runtime.InteropServices;
using System.Text;
using Vanara.PInvoke;

namespace NativeWin32
{
    /// <summary>The project's own user32/kernel32 helpers for windows and processes (049, 043).</summary>
    public static partial class NativeMethods
    {
        public delegate int PropEnumProcEx(IntPtr hwnd, IntPtr lpszString, IntPtr hData, IntPtr dwData);

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            public uint length;
            public uint flags;
            public ShowWindowCommand showCmd;
            public POINT ptMinPosition;
            public POINT ptMaxPosition;
            public RECT rcNormalPosition;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct FLASHWINFO
        {
            public uint cbSize;
            public IntPtr hwnd;
            public uint dwFlags;
            public uint uCount;
            public uint dwTimeout;
        }

        private const uint FLASHW_ALL = 3, FLASHW_TIMERNOFG = 12, PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

        [DllImport("user32.dll", SetLastError = true)]
        public static extern int EnumPropsEx(IntPtr hWnd, PropEnumProcEx lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool SetPropW(IntPtr hWnd, string lpString, nint hData);

        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern bool SetPropA(IntPtr hWnd, string lpString, nint hData);

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr RemovePropW(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern IntPtr RemovePropA(IntPtr hWnd, string lpString);

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement", SetLastError = true)]
        private static extern bool GetWindowPlacementNative(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll", EntryPoint = "FlashWindowEx")]
        private static extern bool FlashWindowExNative(ref FLASHWINFO pwfi);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool BringWindowToTop(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool fAttach);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool QueryFullProcessImageName(IntPtr hProcess, uint dwFlags, StringBuilder lpExeName, ref uint lpdwSize);

        public static string GetClassName(HWND hwnd) => GetClassName(hwnd, 256);

        public static uint GetWindowThreadId(HWND hwnd) => GetWindowThreadProcessId((IntPtr)hwnd, out _);

        public static WINDOWPLACEMENT GetWindowPlacement(HWND hwnd)
        {
            var placement = new WINDOWPLACEMENT { length = (uint)Marshal.SizeOf(typeof(WINDOWPLACEMENT)) };
            GetWindowPlacementNative((IntPtr)hwnd, ref placement);
            return placement;
        }

        /// <summary>Flashes caption and taskbar button until the window comes to the foreground.</summary>
        public static bool FlashWindowEx(HWND hwnd)
        {
            var info = new FLASHWINFO { cbSize = (uint)Marshal.SizeOf(typeof(FLASHWINFO)), hwnd = (IntPtr)hwnd, dwFlags = FLASHW_ALL | FLASHW_TIMERNOFG };
            return FlashWindowExNative(ref info);
        }

        /// <summary>Brings the window to the foreground, attaching to the input of the current foreground thread when asked, which Windows otherwise refuses to other processes.</summary>
        public static bool SetForegroundWindowForce(HWND hwnd, bool attachToForegroundThread)
        {
            var foregroundThreadId = GetWindowThreadProcessId(GetForegroundWindow(), out _);
            var currentThreadId = GetCurrentThreadId();
            var attach = attachToForegroundThread && foregroundThreadId != 0 && foregroundThreadId != currentThreadId;
            if (attach)
                AttachThreadInput(currentThreadId, foregroundThreadId, true);
            try
            {
                BringWindowToTop((IntPtr)hwnd);
                return SetForegroundWindow((IntPtr)hwnd);
            }
            finally
            {
                if (attach)
                    AttachThreadInput(currentThreadId, foregroundThreadId, false);
            }
        }
    }
}
