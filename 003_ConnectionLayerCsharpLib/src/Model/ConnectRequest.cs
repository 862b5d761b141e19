using System;
using System.Runtime.InteropServices;

namespace Connection.Layer.Csharp.Lib.src.Model
{
    // Layout of the native Connection.Layer.C.Lib structure (not in the repo): the fields its callers need.
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public class ConnectRequest
    {
        public int DeviceIdentifier;
        public int CommDeviceType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string DeviceName;
        public int UsbVendorId;
        public int UsbProductId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string IpAddress;
        public int IpPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string MacAddress;
    }
}
