using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace GarmeVan.Wifi
{
    /// <summary>
    /// The wireless networks the machine's WLAN interfaces see, read through the OS WLAN API (wlanapi.dll).
    /// </summary>
    public sealed class WlanManager : IDisposable
    {
        private const uint WLAN_CLIENT_VERSION_VISTA = 2;
        private IntPtr clientHandle;
        private WlanConnection[] availableConnections = Array.Empty<WlanConnection>();

        /// <summary>Opens a WLAN client session; throws when the OS offers no WLAN service.</summary>
        public WlanManager()
        {
            var error = NativeMethods.WlanOpenHandle(WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero, out _, out clientHandle);
            if (error != 0)
                throw new Win32Exception((int)error);
        }

        /// <summary>The networks seen by the last <see cref="Refresh"/>.</summary>
        public WlanConnection[] AvailableConnections => availableConnections;

        /// <summary>Reads the available networks of every WLAN interface.</summary>
        public void Refresh()
        {
            var error = NativeMethods.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out var interfaceList);
            if (error != 0)
                throw new Win32Exception((int)error);

            var connections = new List<WlanConnection>();
            try
            {
                var interfaceCount = Marshal.ReadInt32(interfaceList);
                var interfaceSize = Marshal.SizeOf<NativeMethods.WLAN_INTERFACE_INFO>();
                for (var i = 0; i < interfaceCount; i++)
                {
                    var info = Marshal.PtrToStructure<NativeMethods.WLAN_INTERFACE_INFO>(interfaceList + 8 + i * interfaceSize);
                    var interfaceGuid = info.InterfaceGuid;
                    if (NativeMethods.WlanGetAvailableNetworkList(clientHandle, ref interfaceGuid, 0, IntPtr.Zero, out var networkList) != 0)
                        continue;
                    try
                    {
                        var networkCount = Marshal.ReadInt32(networkList);
                        var networkSize = Marshal.SizeOf<NativeMethods.WLAN_AVAILABLE_NETWORK>();
                        for (var j = 0; j < networkCount; j++)
                        {
                            var network = Marshal.PtrToStructure<NativeMethods.WLAN_AVAILABLE_NETWORK>(networkList + 8 + j * networkSize);
                            connections.Add(new WlanConnection(interfaceGuid, network.strProfileName,
                                Encoding.UTF8.GetString(network.dot11Ssid.ucSSID, 0, (int)Math.Min(network.dot11Ssid.uSSIDLength, 32)),
                                network.wlanSignalQuality, (network.dwFlags & NativeMethods.WLAN_AVAILABLE_NETWORK_CONNECTED) != 0));
                        }
                    }
                    finally
                    {
                        NativeMethods.WlanFreeMemory(networkList);
                    }
                }
            }
            finally
            {
                NativeMethods.WlanFreeMemory(interfaceList);
            }

            availableConnections = connections.ToArray();
        }

        public void Dispose()
        {
            if (clientHandle == IntPtr.Zero)
                return;
            NativeMethods.WlanCloseHandle(clientHandle, IntPtr.Zero);
            clientHandle = IntPtr.Zero;
        }

        private static class NativeMethods
        {
            internal const uint WLAN_AVAILABLE_NETWORK_CONNECTED = 1;

            [DllImport("wlanapi.dll")]
            internal static extern uint WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

            [DllImport("wlanapi.dll")]
            internal static extern uint WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

            [DllImport("wlanapi.dll")]
            internal static extern uint WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

            [DllImport("wlanapi.dll")]
            internal static extern uint WlanGetAvailableNetworkList(IntPtr hClientHandle, ref Guid pInterfaceGuid, uint dwFlags, IntPtr pReserved, out IntPtr ppAvailableNetworkList);

            [DllImport("wlanapi.dll")]
            internal static extern void WlanFreeMemory(IntPtr pMemory);

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct WLAN_INTERFACE_INFO
            {
                public Guid InterfaceGuid;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string strInterfaceDescription;
                public int isState;
            }

            [StructLayout(LayoutKind.Sequential)]
            internal struct DOT11_SSID
            {
                public uint uSSIDLength;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
                public byte[] ucSSID;
            }

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal struct WLAN_AVAILABLE_NETWORK
            {
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
                public string strProfileName;
                public DOT11_SSID dot11Ssid;
                public int dot11BssType;
                public uint uNumberOfBssids;
                public int bNetworkConnectable;
                public uint wlanNotConnectableReason;
                public uint uNumberOfPhyTypes;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
                public int[] dot11PhyTypes;
                public int bMorePhyTypes;
                public uint wlanSignalQuality;
                public int bSecurityEnabled;
                public int dot11DefaultAuthAlgorithm;
                public int dot11DefaultCipherAlgorithm;
                public uint dwFlags;
                public uint dwReserved;
            }
        }
    }
}
