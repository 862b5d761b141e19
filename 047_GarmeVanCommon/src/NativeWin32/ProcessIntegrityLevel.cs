using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace NativeWin32
{
    /// <summary>Mandatory integrity level of a process, ordered from low to high.</summary>
    public enum ProcessIntegrityLevel
    {
        Unknown,
        Untrusted,
        Low,
        Medium,
        MediumPlus,
        High,
        System,
        Protected
    }

    public static class ProcessIntegrityLevelHelper
    {
        private const uint PROCESS_QUERY_INFORMATION = 0x0400;
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
        private const uint TOKEN_QUERY = 0x0008;
        private const int TokenIntegrityLevel = 25;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inherit, uint processId);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetTokenInformation(IntPtr token, int infoClass, IntPtr info, int length, out int returnLength);

        [DllImport("advapi32.dll")]
        private static extern IntPtr GetSidSubAuthorityCount(IntPtr sid);

        [DllImport("advapi32.dll")]
        private static extern IntPtr GetSidSubAuthority(IntPtr sid, uint index);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        public static ProcessIntegrityLevel FromProcess(Process process) => FromProcess((uint)process.Id, true);

        /// <param name="fullQueryAccess">open the process for full query access; false asks only for limited query access (works across integrity levels)</param>
        public static ProcessIntegrityLevel FromProcess(uint processId, bool fullQueryAccess)
        {
            var process = OpenProcess(fullQueryAccess ? PROCESS_QUERY_INFORMATION : PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (process == IntPtr.Zero)
                throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                if (!OpenProcessToken(process, TOKEN_QUERY, out IntPtr token))
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    GetTokenInformation(token, TokenIntegrityLevel, IntPtr.Zero, 0, out int length);
                    var buffer = Marshal.AllocHGlobal(length);
                    try
                    {
                        if (!GetTokenInformation(token, TokenIntegrityLevel, buffer, length, out length))
                            throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                        // TOKEN_MANDATORY_LABEL starts with SID_AND_ATTRIBUTES, whose first field is the SID pointer
                        var sid = Marshal.ReadIntPtr(buffer);
                        var count = Marshal.ReadByte(GetSidSubAuthorityCount(sid));
                        var rid = (uint)Marshal.ReadInt32(GetSidSubAuthority(sid, (uint)(count - 1)));
                        return FromRid(rid);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
                finally
                {
                    CloseHandle(token);
                }
            }
            finally
            {
                CloseHandle(process);
            }
        }

        private static ProcessIntegrityLevel FromRid(uint rid)
        {
            if (rid >= 0x5000) return ProcessIntegrityLevel.Protected;
            if (rid >= 0x4000) return ProcessIntegrityLevel.System;
            if (rid >= 0x3000) return ProcessIntegrityLevel.High;
            if (rid >= 0x2100) return ProcessIntegrityLevel.MediumPlus;
            if (rid >= 0x2000) return ProcessIntegrityLevel.Medium;
            if (rid >= 0x1000) return ProcessIntegrityLevel.Low;
            return ProcessIntegrityLevel.Untrusted;
        }
    }
}
