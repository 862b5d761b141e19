using System;
using System.Linq;
using System.Runtime.InteropServices;

// The Native Wifi API (wlanapi.dll) as the WLAN counters use it: declarations of the called functions and their structures.
namespace Dralevio.Longinus.Client.PerformanceSystem.Wlan.WlanApi
{
    public enum WlanInterfaceState
    {
        NotReady = 0,
        Connected = 1,
        AdHocNetworkFormed = 2,
        Disconnecting = 3,
        Disconnected = 4,
        Associating = 5,
        Discovering = 6,
        Authenticating = 7,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Dot11Ssid : IEquatable<Dot11Ssid>
    {
        public uint SSIDLength;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public byte[] SSID;

        public bool Equals(Dot11Ssid other)
            => SSIDLength == other.SSIDLength && (SSID ?? new byte[0]).Take((int)SSIDLength).SequenceEqual((other.SSID ?? new byte[0]).Take((int)other.SSIDLength));

        public override bool Equals(object obj) => obj is Dot11Ssid other && Equals(other);

        public override int GetHashCode() => (int)SSIDLength;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WlanAssociationAttributes
    {
        public Dot11Ssid dot11Ssid;
        public int dot11BssType;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] dot11Bssid;

        public int dot11PhyType;
        public uint dot11PhyIndex;
        public uint wlanSignalQuality;
        public uint rxRate;
        public uint txRate;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WlanSecurityAttributes
    {
        public int securityEnabled;
        public int oneXEnabled;
        public int dot11AuthAlgorithm;
        public int dot11CipherAlgorithm;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WlanConnectionAttributes
    {
        public WlanInterfaceState isState;
        public int wlanConnectionMode;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string profileName;

        public WlanAssociationAttributes wlanAssociationAttributes;
        public WlanSecurityAttributes wlanSecurityAttributes;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WlanInterfaceInfo
    {
        public Guid interfaceGuid;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string interfaceDescription;

        public WlanInterfaceState isState;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WlanBssEntry
    {
        public Dot11Ssid dot11Ssid;
        public uint phyId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] dot11Bssid;

        public int dot11BssType;
        public int dot11BssPhyType;
        public int rssi;
        public uint linkQuality;
        public byte inRegDomain;
        public ushort beaconPeriod;
        public ulong timestamp;
        public ulong hostTimestamp;
        public ushort capabilityInformation;
        public uint chCenterFrequency;
        public uint rateSetLength;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
        public ushort[] rateSet;

        public uint ieOffset;
        public uint ieSize;
    }

    internal static class NativeMethods
    {
        internal const int IntfOpcodeCurrentConnection = 7;
        internal const int Dot11BssTypeAny = 3;

        [DllImport("wlanapi.dll")]
        internal static extern int WlanOpenHandle(uint clientVersion, IntPtr reserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr reserved, out IntPtr interfaceList);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanQueryInterface(IntPtr clientHandle, ref Guid interfaceGuid, int opCode, IntPtr reserved, out int dataSize, out IntPtr data, out int opcodeValueType);

        [DllImport("wlanapi.dll")]
        internal static extern int WlanGetNetworkBssList(IntPtr clientHandle, ref Guid interfaceGuid, IntPtr dot11Ssid, int dot11BssType, [MarshalAs(UnmanagedType.Bool)] bool securityEnabled, IntPtr reserved, out IntPtr bssList);

        [DllImport("wlanapi.dll")]
        internal static extern void WlanFreeMemory(IntPtr memory);

        internal static void ThrowOnError(int error)
        {
            if (error != 0)
                throw new System.ComponentModel.Win32Exception(error);
        }
    }
}
