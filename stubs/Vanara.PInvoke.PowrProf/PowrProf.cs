// Stand-in for the Vanara.PInvoke.PowrProf package (not served by NuGet here): the powrprof.dll
// power-scheme functions GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows: that is the host's edge.
using System;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class PowrProf
    {
        private const string Lib = "powrprof.dll";

        public static Win32Error PowerGetActiveScheme(out Guid pActivePolicyGuid)
        {
            var err = PowerGetActiveScheme(HKEY.NULL, out IntPtr p);
            pActivePolicyGuid = err.Succeeded && p != IntPtr.Zero ? Marshal.PtrToStructure<Guid>(p) : Guid.Empty;
            if (p != IntPtr.Zero) LocalFree(p);
            return err;
        }

        [DllImport(Lib)]
        private static extern Win32Error PowerGetActiveScheme(HKEY UserRootPowerKey, out IntPtr ActivePolicyGuid);

        [DllImport("kernel32.dll")]
        private static extern IntPtr LocalFree(IntPtr hMem);

        [DllImport(Lib)]
        public static extern uint PowerReadACValueIndex(HKEY RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, ref uint AcValueIndex);

        [DllImport(Lib)]
        public static extern Win32Error PowerWriteACValueIndex(HKEY RootPowerKey, ref Guid SchemeGuid, ref Guid SubGroupOfPowerSettingsGuid, ref Guid PowerSettingGuid, uint AcValueIndex);

        [DllImport(Lib)]
        public static extern Win32Error PowerSetActiveScheme(HKEY UserRootPowerKey, ref Guid SchemeGuid);
    }
}
