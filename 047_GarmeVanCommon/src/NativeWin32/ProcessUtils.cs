using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace NativeWin32
{
    /// <summary>
    /// The project's own session and process helpers for the service (wtsapi32, advapi32, userenv): start a program
    /// in a user's session, or elevated with the token of that session's winlogon.
    /// </summary>
    public static partial class ProcessUtils
    {
        private const uint TOKEN_ALL_ACCESS = 0xF01FF;
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x0020;
        private const uint TOKEN_QUERY = 0x0008;
        private const uint SE_PRIVILEGE_ENABLED = 0x0002;
        private const int SecurityImpersonation = 2;
        private const int TokenPrimary = 1;
        private const int TokenUIAccess = 26;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        private const uint CREATE_NEW_CONSOLE = 0x00000010;
        private const uint STARTF_USESHOWWINDOW = 0x00000001;
        private const short SW_HIDE = 0;
        private const short SW_SHOW = 5;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute;
            public uint dwFlags;
            public short wShowWindow;
            public short cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public uint dwProcessId;
            public uint dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            public long Luid;
            public uint Attributes;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DuplicateTokenEx(IntPtr existingToken, uint desiredAccess, IntPtr tokenAttributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetTokenInformation(IntPtr token, int infoClass, ref uint info, int length);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool LookupPrivilegeValue(string systemName, string name, out long luid);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool AdjustTokenPrivileges(IntPtr token, bool disableAll, ref TOKEN_PRIVILEGES newState, uint length, IntPtr previousState, IntPtr returnLength);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyEnvironmentBlock(IntPtr environment);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr handle);

        public static uint GetActiveSessionId() => WTSGetActiveConsoleSessionId();

        public static string CreateCommandLine(string path, string arguments)
            => string.IsNullOrEmpty(arguments) ? $"\"{path}\"" : $"\"{path}\" {arguments}";

        /// <summary>Enables the named privilege in the token of the given process.</summary>
        public static bool EnablePrivilege(string privilegeName, Process process)
        {
            if (!OpenProcessToken(process.Handle, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out IntPtr token))
                return false;
            try
            {
                if (!LookupPrivilegeValue(null, privilegeName, out long luid))
                    return false;
                var privileges = new TOKEN_PRIVILEGES { PrivilegeCount = 1, Luid = luid, Attributes = SE_PRIVILEGE_ENABLED };
                return AdjustTokenPrivileges(token, false, ref privileges, 0, IntPtr.Zero, IntPtr.Zero) && Marshal.GetLastWin32Error() == 0;
            }
            finally
            {
                CloseHandle(token);
            }
        }

        public static uint StartProcessForActiveSession(string path) => StartProcessForSession(GetActiveSessionId(), path);

        /// <summary>Starts the program as the user logged on to the session; returns its process id.</summary>
        public static uint StartProcessForSession(uint sessionId, string path)
        {
            if (!WTSQueryUserToken(sessionId, out IntPtr userToken))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                return StartWithToken(userToken, null, path, CreateCommandLine(path, null), System.IO.Path.GetDirectoryName(path), true);
            }
            finally
            {
                CloseHandle(userToken);
            }
        }

        public static uint StartProcessForActiveWinlogonSession(string path, string commandLine, string workingDirectory, bool visible, bool uiAccess)
            => StartProcessForWinlogonSession(GetActiveSessionId(), path, commandLine, workingDirectory, visible, uiAccess);

        /// <summary>Starts the program elevated, with the token of the session's winlogon; returns its process id.</summary>
        public static uint StartProcessForWinlogonSession(uint sessionId, string path, string commandLine, string workingDirectory, bool visible, bool uiAccess)
        {
            var winlogon = Process.GetProcessesByName("winlogon").FirstOrDefault(p => (uint)p.SessionId == sessionId)
                ?? throw new InvalidOperationException($"No winlogon in session {sessionId}.");
            using (winlogon)
            {
                if (!OpenProcessToken(winlogon.Handle, TOKEN_ALL_ACCESS, out IntPtr winlogonToken))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    return StartWithToken(winlogonToken, uiAccess ? 1u : (uint?)null, path, commandLine, workingDirectory, visible);
                }
                finally
                {
                    CloseHandle(winlogonToken);
                }
            }
        }

        private static uint StartWithToken(IntPtr sourceToken, uint? uiAccess, string path, string commandLine, string workingDirectory, bool visible)
        {
            if (!DuplicateTokenEx(sourceToken, TOKEN_ALL_ACCESS, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out IntPtr token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            IntPtr environment = IntPtr.Zero;
            try
            {
                if (uiAccess.HasValue)
                {
                    var value = uiAccess.Value;
                    if (!SetTokenInformation(token, TokenUIAccess, ref value, sizeof(uint)))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                CreateEnvironmentBlock(out environment, token, false);

                var startupInfo = new STARTUPINFO
                {
                    cb = Marshal.SizeOf<STARTUPINFO>(),
                    lpDesktop = @"winsta0\default",
                    dwFlags = STARTF_USESHOWWINDOW,
                    wShowWindow = visible ? SW_SHOW : SW_HIDE
                };
                if (!CreateProcessAsUser(token, path, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_UNICODE_ENVIRONMENT | CREATE_NEW_CONSOLE,
                        environment, workingDirectory, ref startupInfo, out PROCESS_INFORMATION info))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                CloseHandle(info.hThread);
                CloseHandle(info.hProcess);
                return info.dwProcessId;
            }
            finally
            {
                if (environment != IntPtr.Zero)
                    DestroyEnvironmentBlock(environment);
                CloseHandle(token);
            }
        }
    }
}
