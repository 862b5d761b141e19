using System;
using System.ComponentModel;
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
        private const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000, TOKEN_QUERY = 8;
        private const int TokenIntegrityLevel = 25;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr tokenHandle, int tokenInformationClass, IntPtr tokenInformation, int tokenInformationLength, out int returnLength);

        [DllImport("advapi32.dll")]
        private static extern IntPtr GetSidSubAuthorityCount(IntPtr sid);

        [DllImport("advapi32.dll")]
        private static extern IntPtr GetSidSubAuthority(IntPtr sid, uint subAuthority);

        public static ProcessIntegrityLevel FromProcess(Process process) => FromProcess((uint)process.Id, false);

        /// <summary>Reads the integrity level from the process token; on failure throws when asked to, else Unknown.</summary>
        public static ProcessIntegrityLevel FromProcess(uint processId, bool throwOnError)
        {
            try
            {
                return FromRid(ReadIntegrityRid(processId));
            }
            catch (Exception) when (!throwOnError)
            {
                return ProcessIntegrityLevel.Unknown;
            }
        }

        private static ProcessIntegrityLevel FromRid(uint rid)
        {
            if (rid >= 0x5000) return ProcessIntegrityLevel.Protected;
            if (rid >= 0x4000) return ProcessIntegrityLevel.System;
            if (rid >= 0x3000) return ProcessIntegrityLevel.High;
            if (rid > 0x2000) return ProcessIntegrityLevel.MediumPlus;
            if (rid == 0x2000) return ProcessIntegrityLevel.Medium;
            if (rid >= 0x1000) return ProcessIntegrityLevel.Low;
            return ProcessIntegrityLevel.Untrusted;
        }

        private static uint ReadIntegrityRid(uint processId)
        {
            var process = OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
            if (process == IntPtr.Zero)
                throw new Win32Exception();
            var token = IntPtr.Zero;
            var buffer = IntPtr.Zero;
            try
            {
                if (!OpenProcessToken(process, TOKEN_QUERY, out token))
                    throw new Win32Exception();
                GetTokenInformation(token, TokenIntegrityLevel, IntPtr.Zero, 0, out var length);
                buffer = Marshal.AllocHGlobal(length);
                if (!GetTokenInformation(token, TokenIntegrityLevel, buffer, length, out length))
                    throw new Win32Exception();
                // TOKEN_MANDATORY_LABEL starts with the SID pointer; the level is the SID's last sub-authority.
                var sid = Marshal.ReadIntPtr(buffer);
                var count = Marshal.ReadByte(GetSidSubAuthorityCount(sid));
                return (uint)Marshal.ReadInt32(GetSidSubAuthority(sid, (uint)(count - 1)));
            }
            finally
            {
                if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
                if (token != IntPtr.Zero) CloseHandle(token);
                CloseHandle(process);
            }
        }
    }
}
