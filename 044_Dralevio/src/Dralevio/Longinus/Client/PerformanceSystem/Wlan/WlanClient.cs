using System;
using System.Runtime.InteropServices;
using Dralevio.Longinus.Client.PerformanceSystem.Wlan.WlanApi;

namespace Dralevio.Longinus.Client.PerformanceSystem.Wlan
{
    /// <summary>
    /// The process's session with the WLAN service (wlanapi.dll): its wireless interfaces, each with its state, current
    /// connection and the BSS entries it sees.
    /// </summary>
    public sealed class WlanClient
    {
        private static readonly object SyncRoot = new object();
        private static WlanClient instance;
        private readonly IntPtr clientHandle;

        private WlanClient()
        {
            NativeMethods.ThrowOnError(NativeMethods.WlanOpenHandle(2, IntPtr.Zero, out _, out clientHandle));
        }

        public static WlanClient GetInstance()
        {
            lock (SyncRoot)
                return instance ??= new WlanClient();
        }

        public WlanInterface[] Interfaces
        {
            get
            {
                NativeMethods.ThrowOnError(NativeMethods.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out IntPtr list));
                try
                {
                    int count = Marshal.ReadInt32(list);
                    var result = new WlanInterface[count];
                    int size = Marshal.SizeOf<WlanInterfaceInfo>();
                    for (int i = 0; i < count; i++)
                        result[i] = new WlanInterface(clientHandle, Marshal.PtrToStructure<WlanInterfaceInfo>(list + 8 + i * size));
                    return result;
                }
                finally
                {
                    NativeMethods.WlanFreeMemory(list);
                }
            }
        }

        public sealed class WlanInterface
        {
            private readonly IntPtr clientHandle;
            private WlanInterfaceInfo info;

            internal WlanInterface(IntPtr clientHandle, WlanInterfaceInfo info)
            {
                this.clientHandle = clientHandle;
                this.info = info;
            }

            public WlanInterfaceState InterfaceState => info.isState;

            public WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    NativeMethods.ThrowOnError(NativeMethods.WlanQueryInterface(clientHandle, ref info.interfaceGuid, NativeMethods.IntfOpcodeCurrentConnection, IntPtr.Zero, out _, out IntPtr data, out _));
                    try
                    {
                        return Marshal.PtrToStructure<WlanConnectionAttributes>(data);
                    }
                    finally
                    {
                        NativeMethods.WlanFreeMemory(data);
                    }
                }
            }

            public WlanBssEntry[] GetNetworkBssList()
            {
                NativeMethods.ThrowOnError(NativeMethods.WlanGetNetworkBssList(clientHandle, ref info.interfaceGuid, IntPtr.Zero, NativeMethods.Dot11BssTypeAny, false, IntPtr.Zero, out IntPtr list));
                try
                {
                    int count = Marshal.ReadInt32(list, 4);
                    var result = new WlanBssEntry[count];
                    int size = Marshal.SizeOf<WlanBssEntry>();
                    for (int i = 0; i < count; i++)
                        result[i] = Marshal.PtrToStructure<WlanBssEntry>(list + 8 + i * size);
                    return result;
                }
                finally
                {
                    NativeMethods.WlanFreeMemory(list);
                }
            }
        }
    }
}
