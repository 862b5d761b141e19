// Stand-in for the Vanara.PInvoke.User32 package (not served): ExitWindowsEx, which the service's pending
// update monitor calls, declared with DllImport as the real wrapper does (host's edge on Linux).
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class User32
    {
        [Flags]
        public enum ExitWindowsFlags : uint
        {
            EWX_LOGOFF = 0, EWX_SHUTDOWN = 1, EWX_REBOOT = 2, EWX_FORCE = 4, EWX_POWEROFF = 8, EWX_FORCEIFHUNG = 0x10,
        }

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ExitWindowsEx(ExitWindowsFlags uFlags, SystemShutDownReason dwReason);
    }
}
