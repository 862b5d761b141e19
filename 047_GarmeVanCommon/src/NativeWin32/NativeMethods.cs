using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Vanara.PInvoke;

namespace NativeWin32
{
    /// <summary>The project's own user32 helpers (window class, shell window, window process, hooks).</summary>
    public static partial class NativeMethods
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "GetClassNameW")]
        private static extern int GetClassNameNative(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetShellWindow")]
        private static extern IntPtr GetShellWindowNative();

        [DllImport("user32.dll", EntryPoint = "SetShellWindow", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetShellWindowNative(IntPtr hWnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        public static string GetClassName(HWND hwnd, int maxLength)
        {
            var className = new StringBuilder(maxLength);
            return GetClassNameNative((IntPtr)hwnd, className, className.Capacity) > 0 ? className.ToString() : string.Empty;
        }

        public static IntPtr GetShellWindow() => GetShellWindowNative();

        public static bool SetShellWindow(IntPtr hwnd) => SetShellWindowNative(hwnd);

        public static uint GetWindowProcessId(HWND hwnd)
        {
            GetWindowThreadProcessId((IntPtr)hwnd, out uint processId);
            return processId;
        }

        /// <summary>Full path of the executable that owns the window, or null.</summary>
        public static string GetProcessPathFromWindowHandle(HWND hwnd) => GetProcessPathFromProcessId(GetWindowProcessId(hwnd));

        /// <summary>Full path of the process's executable, or null.</summary>
        public static string GetProcessPathFromProcessId(uint processId)
        {
            if (processId == 0)
                return null;
            try
            {
                using (var process = Process.GetProcessById((int)processId))
                    return process.MainModule?.FileName;
            }
            catch
            {
                return null;
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWow64Process(IntPtr hProcess, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

        /// <summary>True when the process runs as a 64-bit process (on a 64-bit system and not under WOW64).</summary>
        public static bool Is64Bit(Process process)
        {
            if (!Environment.Is64BitOperatingSystem)
                return false;
            return IsWow64Process(process.Handle, out bool isWow64) && !isWow64;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ANIMATIONINFO
        {
            public uint cbSize;
            public int iMinAnimate;
        }

        private const uint SPI_SETANIMATION = 0x0049;
        private const uint SPIF_UPDATEINIFILE_SENDCHANGE = 0x0003;

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref ANIMATIONINFO pvParam, uint fWinIni);

        /// <summary>Switches the minimize/restore animation of windows on or off for the user.</summary>
        public static bool SetWindowAnimations(bool enabled)
        {
            var info = new ANIMATIONINFO { cbSize = (uint)Marshal.SizeOf<ANIMATIONINFO>(), iMinAnimate = enabled ? 1 : 0 };
            return SystemParametersInfo(SPI_SETANIMATION, info.cbSize, ref info, SPIF_UPDATEINIFILE_SENDCHANGE);
        }

        /// <summary>Installs a global low-level hook on the calling thread.</summary>
        public static User32.SafeHHOOK SetHook(User32.HookType hookType, User32.HookProc hookProc)
        {
            using (var module = Process.GetCurrentProcess().MainModule)
                return User32.SetWindowsHookEx(hookType, hookProc, GetModuleHandle(module.ModuleName), 0);
        }
    }
}
