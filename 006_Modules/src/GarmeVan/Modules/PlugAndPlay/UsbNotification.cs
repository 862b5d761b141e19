/*
 * Registers a window to receive Windows device-change messages for one device interface class and
 * later releases that registration. RegisterUsbDeviceNotification builds a broadcast header in
 * unmanaged memory, hands it to RegisterDeviceNotification and keeps the returned handle in a
 * static field. UnregisterUsbDeviceNotification disposes that handle, so it has to follow a
 * register call. The public constants are message and event codes that a window procedure compares
 * against.
 */
using System;
using System.Runtime.InteropServices;
using Vanara.PInvoke;
namespace GarmeVan.Modules.PlugAndPlay
{
    public static class UsbNotification
    {
        public const int DBT_DEVNODES_CHANGED = 7;
        public const int DBT_DEVICEARRIVAL = 32768;
        public const int DBT_DEVICEREMOVECOMPLETE = 32772;
        public const int WM_DEVICECHANGE = 537;
        /// <summary>
        /// Holds the handle from the latest registration only; unregistering disposes this one
        /// handle.
        /// </summary>
        private static User32.SafeHDEVNOTIFY s_deviceNotificationHandle;
        private static readonly Guid s_HidGuid = new Guid(MachineGUIDs.GUID_ID_0094);
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string dbcc_name;
        }
        /// <summary>
        /// Registration form of the broadcast header with no name buffer, so Marshal.SizeOf yields
        /// a small fixed size instead of the 255-character name field of the public struct.
        /// </summary>
        private struct DeviceBroadcastHeader
        {
            internal int Size;
            internal int DeviceType;
            internal int Reserved;
            internal Guid ClassGuid;
            internal short Flags;
        }
        public static void RegisterUsbDeviceNotification(nint windowHandle)
        {
            // DeviceType 5 is the Windows device-interface type, which makes ClassGuid act as the
            // filter for which devices raise notifications.
            DeviceBroadcastHeader devBroadcastDeviceInterface = new DeviceBroadcastHeader()
            {
                DeviceType = 5,
                Reserved = 0,
                ClassGuid = s_HidGuid,
                Flags = 0
            };
            // Size has to be filled in before copying, because Windows reads the first field to
            // learn how long the structure is.
            devBroadcastDeviceInterface.Size = Marshal.SizeOf<DeviceBroadcastHeader>(devBroadcastDeviceInterface);
            var devBroadcastDeviceInterfaceBuffer = Marshal.AllocHGlobal(devBroadcastDeviceInterface.Size);
            Marshal.StructureToPtr(devBroadcastDeviceInterface, devBroadcastDeviceInterfaceBuffer, true);
            s_deviceNotificationHandle = User32.RegisterDeviceNotification(windowHandle, devBroadcastDeviceInterfaceBuffer, User32.DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);
            Marshal.FreeHGlobal(devBroadcastDeviceInterfaceBuffer);
        }
        /// <summary>
        /// Must follow RegisterUsbDeviceNotification; before that the static handle is still null.
        /// </summary>
        public static void UnregisterUsbDeviceNotification()
        {
            s_deviceNotificationHandle.Dispose();
        }
    }
}
