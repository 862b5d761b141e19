// Stand-in for the Vanara.PInvoke.Security package (not served): InitiateSystemShutdownEx, which the
// service's reboot and shutdown call, declared with DllImport as the real wrapper does (host's edge on Linux).
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class AdvApi32
    {
        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "InitiateSystemShutdownExW")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool InitiateSystemShutdownEx(string lpMachineName, string lpMessage, uint dwTimeout,
            [MarshalAs(UnmanagedType.Bool)] bool bForceAppsClosed, [MarshalAs(UnmanagedType.Bool)] bool bRebootAfterShutdown, SystemShutDownReason dwReason);
    }
}
