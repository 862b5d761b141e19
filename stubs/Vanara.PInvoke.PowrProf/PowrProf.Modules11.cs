// Stand-in for the Vanara.PInvoke.PowrProf package (not served by NuGet here): the powrprof.dll
// standby call the modules make, declared with DllImport as the real wrapper does.
// On Linux the call reaches no Windows: that is the host's edge.
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class PowrProf
    {
        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool SetSuspendState([MarshalAs(UnmanagedType.U1)] bool hibernate, [MarshalAs(UnmanagedType.U1)] bool forceCritical, [MarshalAs(UnmanagedType.U1)] bool disableWakeEvent);
    }
}
