// Stand-in for the Vanara.PInvoke.Security package (not served by NuGet here): the advapi32.dll
// functions, structures and handles GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Vanara.PInvoke
{
    public static partial class AdvApi32
    {
        private const string Lib = "advapi32.dll";

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeSC_HANDLE OpenSCManager(string lpMachineName, string lpDatabaseName, ScManagerAccessTypes dwDesiredAccess);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeSC_HANDLE OpenService(SafeSC_HANDLE hSCManager, string lpServiceName, ServiceAccessTypes dwDesiredAccess);

        [DllImport(Lib, SetLastError = true)]
        public static extern SC_LOCK LockServiceDatabase(SafeSC_HANDLE hSCManager);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool UnlockServiceDatabase(SC_LOCK ScLock);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ChangeServiceConfig2(SafeSC_HANDLE hService, ServiceConfigOption dwInfoLevel, ref SERVICE_FAILURE_ACTIONS lpInfo);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool RevertToSelf();

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DuplicateToken(HTOKEN ExistingTokenHandle, SECURITY_IMPERSONATION_LEVEL ImpersonationLevel, out SafeHTOKEN DuplicateTokenHandle);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, LogonUserType dwLogonType, LogonUserProvider dwLogonProvider, out SafeHTOKEN phToken);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool OpenProcessToken(HPROCESS ProcessHandle, TokenAccess DesiredAccess, out SafeHTOKEN TokenHandle);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>A service or service-manager handle closed with CloseServiceHandle.</summary>
        public class SafeSC_HANDLE : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeSC_HANDLE() : base(true) { }
            protected override bool ReleaseHandle() => CloseServiceHandle(handle);
        }

        /// <summary>An access token closed with CloseHandle.</summary>
        public class SafeHTOKEN : SafeHandleZeroOrMinusOneIsInvalid
        {
            public SafeHTOKEN() : base(true) { }
            public SafeHTOKEN(IntPtr preexistingHandle, bool ownsHandle = true) : base(ownsHandle) => SetHandle(preexistingHandle);
            public static implicit operator HTOKEN(SafeHTOKEN h) => h is null ? HTOKEN.NULL : new HTOKEN(h.handle);
            protected override bool ReleaseHandle() => CloseHandle(handle);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SC_LOCK
        {
            private readonly IntPtr handle;
            public bool IsNull => handle == IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct SERVICE_FAILURE_ACTIONS
        {
            public uint dwResetPeriod;
            public string lpRebootMsg;
            public string lpCommand;
            public uint cActions;
            public IntPtr lpsaActions;
        }

        [Flags]
        public enum ScManagerAccessTypes : uint
        {
            SC_MANAGER_ALL_ACCESS = 0xF003F,
        }

        [Flags]
        public enum ServiceAccessTypes : uint
        {
            SERVICE_ALL_ACCESS = 0xF01FF,
        }

        public enum ServiceConfigOption : uint
        {
            SERVICE_CONFIG_FAILURE_ACTIONS = 2,
        }

        public enum SECURITY_IMPERSONATION_LEVEL
        {
            SecurityAnonymous,
            SecurityIdentification,
            SecurityImpersonation,
            SecurityDelegation,
        }

        public enum LogonUserType
        {
            Interactive = 2,
        }

        public enum LogonUserProvider
        {
            Default = 0,
        }

        [Flags]
        public enum TokenAccess : uint
        {
            TOKEN_ASSIGN_PRIMARY = 0x0001,
            TOKEN_DUPLICATE = 0x0002,
            TOKEN_IMPERSONATE = 0x0004,
            TOKEN_QUERY = 0x0008,
        }
    }
}
