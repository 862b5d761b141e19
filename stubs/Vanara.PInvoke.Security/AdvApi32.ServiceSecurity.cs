// Stand-in for the Vanara.PInvoke.Security package (not served by NuGet here): the advapi32.dll service-security
// functions GarmeVan calls, declared with DllImport as the real wrapper does. On Linux the calls reach no Windows.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class AdvApi32
    {
        [DllImport(Lib, SetLastError = true)]
        private static extern bool QueryServiceObjectSecurity(SC_HANDLE hService, SECURITY_INFORMATION dwSecurityInformation,
            IntPtr lpSecurityDescriptor, uint cbBufSize, out uint pcbBytesNeeded);

        /// <summary>Reads the service's security descriptor into a buffer of the size it needs.</summary>
        public static bool QueryServiceObjectSecurity(SC_HANDLE hService, SECURITY_INFORMATION dwSecurityInformation,
            ref SafePSECURITY_DESCRIPTOR lpSecurityDescriptor)
        {
            QueryServiceObjectSecurity(hService, dwSecurityInformation, IntPtr.Zero, 0, out var needed);
            if (needed == 0) return false;
            var descriptor = new SafePSECURITY_DESCRIPTOR((int)needed);
            if (!QueryServiceObjectSecurity(hService, dwSecurityInformation, descriptor.DangerousGetHandle(), needed, out needed))
            {
                descriptor.Dispose();
                return false;
            }
            lpSecurityDescriptor = descriptor;
            return true;
        }

        [DllImport(Lib, SetLastError = true)]
        public static extern bool SetServiceObjectSecurity(SC_HANDLE hService, SECURITY_INFORMATION dwSecurityInformation,
            PSECURITY_DESCRIPTOR lpSecurityDescriptor);

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ConvertSecurityDescriptorToStringSecurityDescriptor(PSECURITY_DESCRIPTOR SecurityDescriptor,
            uint RequestedStringSDRevision, SECURITY_INFORMATION SecurityInformation, out IntPtr StringSecurityDescriptor,
            out uint StringSecurityDescriptorLen);

        /// <summary>The descriptor as SDDL text (revision 1).</summary>
        public static string ConvertSecurityDescriptorToStringSecurityDescriptor(PSECURITY_DESCRIPTOR SecurityDescriptor,
            SECURITY_INFORMATION SecurityInformation)
        {
            if (!ConvertSecurityDescriptorToStringSecurityDescriptor(SecurityDescriptor, 1, SecurityInformation, out var text, out _))
                return null;
            try { return Marshal.PtrToStringUni(text); }
            finally { Marshal.FreeHGlobal(text); }
        }

        [DllImport(Lib)]
        private static extern uint GetSecurityDescriptorLength(IntPtr pSecurityDescriptor);

        /// <summary>A service or service-manager handle that is not owned.</summary>
        public struct SC_HANDLE
        {
            private readonly IntPtr handle;

            public SC_HANDLE(IntPtr handle) => this.handle = handle;

            public static explicit operator SC_HANDLE(IntPtr handle) => new SC_HANDLE(handle);
        }

        /// <summary>A security descriptor in memory this handle owns.</summary>
        public class SafePSECURITY_DESCRIPTOR : SafeHandle
        {
            public SafePSECURITY_DESCRIPTOR() : base(IntPtr.Zero, true) { }

            public SafePSECURITY_DESCRIPTOR(int size) : base(IntPtr.Zero, true) => SetHandle(Marshal.AllocHGlobal(size));

            public override bool IsInvalid => handle == IntPtr.Zero;

            protected override bool ReleaseHandle()
            {
                Marshal.FreeHGlobal(handle);
                return true;
            }

            /// <summary>The descriptor's bytes.</summary>
            public byte[] GetBinaryForm()
            {
                var bytes = new byte[GetSecurityDescriptorLength(handle)];
                Marshal.Copy(handle, bytes, 0, bytes.Length);
                return bytes;
            }
        }
    }
}
