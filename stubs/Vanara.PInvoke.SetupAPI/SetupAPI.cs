// Stand-in for the Vanara.PInvoke.SetupAPI package (not served by NuGet here): the setupapi.dll functions,
// structures and constants that GarmeVan calls, declared with DllImport as the real wrapper does.
// On Linux the calls reach no Windows device manager: that is the host's edge.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vanara.PInvoke
{
    public static partial class SetupAPI
    {
        private const string Lib = "setupapi.dll";

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        public static extern SafeHDEVINFO SetupDiGetClassDevs(in Guid ClassGuid, string Enumerator, HWND hwndParent, DIGCF Flags);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiEnumDeviceInfo(SafeHDEVINFO DeviceInfoSet, uint MemberIndex, ref SP_DEVINFO_DATA DeviceInfoData);

        /// <summary>Enumerates the devices of the set, one SetupDiEnumDeviceInfo call each.</summary>
        public static IEnumerable<SP_DEVINFO_DATA> SetupDiEnumDeviceInfo(SafeHDEVINFO DeviceInfoSet)
        {
            var data = new SP_DEVINFO_DATA { cbSize = (uint)Marshal.SizeOf<SP_DEVINFO_DATA>() };
            for (uint i = 0; SetupDiEnumDeviceInfo(DeviceInfoSet, i, ref data); i++)
            {
                yield return data;
            }
        }

        [DllImport(Lib, SetLastError = true, CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetupDiGetDeviceRegistryProperty(SafeHDEVINFO DeviceInfoSet, ref SP_DEVINFO_DATA DeviceInfoData, SPDRP Property, ref REG_VALUE_TYPE PropertyRegDataType, IntPtr PropertyBuffer, uint PropertyBufferSize, out uint RequiredSize);

        [DllImport(Lib, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);

        public class SafeHDEVINFO : SafeHandle
        {
            public SafeHDEVINFO() : base(IntPtr.Zero, true) { }
            public override bool IsInvalid => handle == IntPtr.Zero || handle == new IntPtr(-1);
            protected override bool ReleaseHandle() => SetupDiDestroyDeviceInfoList(handle);
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SP_DEVINFO_DATA
        {
            public uint cbSize;
            public Guid ClassGuid;
            public uint DevInst;
            public IntPtr Reserved;
        }

        [Flags]
        public enum DIGCF : uint
        {
            DIGCF_DEFAULT = 0x01,
            DIGCF_PRESENT = 0x02,
            DIGCF_ALLCLASSES = 0x04,
            DIGCF_PROFILE = 0x08,
            DIGCF_DEVICEINTERFACE = 0x10,
        }

        public enum SPDRP : uint
        {
            SPDRP_DEVICEDESC = 0x00,
            SPDRP_POWER_DATA = 0x1E,
        }
    }
}
