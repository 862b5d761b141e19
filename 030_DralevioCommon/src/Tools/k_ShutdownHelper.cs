using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Dralevio.Common.Security;

namespace Dralevio.Common.Tools
{
    /// <summary>Restarts or shuts down Windows (with the shutdown privilege of this process).</summary>
    public static class k_ShutdownHelper
    {
        private const uint EWX_SHUTDOWN = 0x1, EWX_REBOOT = 0x2, EWX_FORCE = 0x4, EWX_POWEROFF = 0x8;
        private const uint SE_PRIVILEGE_ENABLED = 0x2;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20;

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("user32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool ExitWindowsEx(uint uFlags, uint dwReason);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out long lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, [MarshalAs(UnmanagedType.Bool)] bool DisableAllPrivileges,
            ref TOKEN_PRIVILEGES NewState, int BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

        public static void RestartWindows(bool ab_Force)
        {
            Exit(EWX_REBOOT | (ab_Force ? EWX_FORCE : 0));
        }

        public static void ShutdownWindows(bool ab_Force)
        {
            Exit(EWX_SHUTDOWN | EWX_POWEROFF | (ab_Force ? EWX_FORCE : 0));
        }

        private static void Exit(uint aui_Flags)
        {
            using (var lk_Token = k_AccessToken.OpenCurrent(e_TokenAccess.Query | (e_TokenAccess)TOKEN_ADJUST_PRIVILEGES))
            {
                if (!LookupPrivilegeValue(null, "SeShutdownPrivilege", out long ll_Luid))
                    throw new Win32Exception();
                var lr_Privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Luid = ll_Luid, Attributes = SE_PRIVILEGE_ENABLED };
                if (!AdjustTokenPrivileges((IntPtr)lk_Token, false, ref lr_Privileges, 0, IntPtr.Zero, IntPtr.Zero))
                    throw new Win32Exception();
            }
            if (!ExitWindowsEx(aui_Flags, 0))
                throw new Win32Exception();
        }
    }

    /// <summary>The system clock.</summary>
    public static class DateTimeExt
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEMTIME
        {
            public short wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetSystemTime(ref SYSTEMTIME lpSystemTime);

        /// <summary>Sets the system clock to the UTC time; true when it was set.</summary>
        public static bool SetSystemTime(DateTime ar_UtcTime)
        {
            var lr_Time = new SYSTEMTIME
            {
                wYear = (short)ar_UtcTime.Year, wMonth = (short)ar_UtcTime.Month, wDayOfWeek = (short)ar_UtcTime.DayOfWeek, wDay = (short)ar_UtcTime.Day,
                wHour = (short)ar_UtcTime.Hour, wMinute = (short)ar_UtcTime.Minute, wSecond = (short)ar_UtcTime.Second, wMilliseconds = (short)ar_UtcTime.Millisecond
            };
            return SetSystemTime(ref lr_Time);
        }
    }
}
