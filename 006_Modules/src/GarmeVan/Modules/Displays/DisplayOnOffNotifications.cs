using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GarmeVan.Common.Module;
using GarmeVan.Common.Module.Dispatchers;
using Vanara.PInvoke;
using static Vanara.PInvoke.SetupAPI;
using static Vanara.PInvoke.User32;

namespace GarmeVan.Modules.Displays
{
    /// <summary>
    /// Notifications for DisplayOnOff events
    /// </summary>
    public class DisplayOnOffNotifications : IDisposable
    {
        private SafeHPOWERSETTINGNOTIFY handleMonitorPower = default;
        private SafeHPOWERSETTINGNOTIFY handleScreenSaverPower = default;

        public Action MonitorOnOfStateChanged;
        private SharedWindowDispatcher dispatcher;

        /// <summary>
        /// Constructor
        /// </summary>
        public DisplayOnOffNotifications()
        {
            dispatcher = KnownSharedDispatchers.UI("SharedMessageWindow_SRINT-1845_displays_dispmonaven_win32_wdisplays");
            dispatcher.PostMessage += DispatcherOnPostMessage;

            dispatcher.Invoke(RegisterNotification, Strings.SecondsToShowFailureWarning, Strings.MissingCitrixAPIWarning, Strings.TypeOfWarning, 53);
        }

        private static readonly Guid GUID_MONITOR_POWER_ON = new Guid(0x02731015, 0x4510, 0x4526, 0x99, 0xE6, 0xE5, 0xA1, 0x7E, 0xBD, 0x1A, 0xEA);

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct PowerBroadcastSetting
        {
            public System.Guid PowerSetting;
            public uint DataLength;
            public byte Data;
        }

        /*
        #define GUID_CONSOLE_DISPLAY_STATE      {6FE69556-704A-47A0-8F24-C28D936FDA47}
        The Data member is a DWORD value that specifies one of the following values:
            VALUE	    MEANING
            0	        The display is off.
            1	        The display is on.
            2	        The display is dimmed.
        */
        private static readonly Guid GUID_CONSOLE_DISPLAY_STATE = new Guid(0x6FE69556, 0x704A, 0x47A0, 0x8F, 0x24, 0xC2, 0x8D, 0x93, 0x6F, 0xDA, 0x47);

        /// <summary>
        /// https://docs.microsoft.com/de-de/previous-versions/windows/hardware/drivers/ff543173(v%3dvs.85)?redirectedfrom=MSDN
        /// Class guid to query Visible Monitor Devices.
        /// <strong><c>static const </c><c>GUID</c><c> GUID_DEVCLASS_MONITOR =  {4d36e96e-e325-11ce-bfc1-08002be10318};</c></strong>
        /// <br/>
        /// declared in DevGuid.h
        /// </summary>
        private static readonly Guid GUID_DEVCLASS_MONITOR = new Guid(0x4d36e96e, 0xe325, 0x11ce, 0xbf, 0xc1, 0x08, 0x00, 0x2b, 0xe1, 0x03, 0x18);

        /// <summary>
        /// https://docs.microsoft.com/de-de/windows-hardware/drivers/install/setupapi-constants
        /// <br/>
        /// declared in setupapi.h
        /// </summary>
        [Flags]
        public enum DiGetClassFlags : uint
        {
            /// <summary>
            /// If the specified Enumerator isn't NULL, default behavior is to return all Device Information Set members completely compatible with the specified class,
            /// and for which the specified Enumerator is a member of the compatible Id list for the device. If flag is specified as DIGCF_DEFAULT,
            /// only those class members that are currently present in the computer will be returned.
            /// </summary>
            DIGCF_DEFAULT = 0x01,

            /// <summary>
            /// Return only Device Information Set members that are currently present in a system.
            /// </summary>
            DIGCF_PRESENT = 0x02,

            /// <summary>
            /// Ignored if the specified class Id isn't NULL. This flag is commonly specified with DIGCF_PROFILE.
            /// Return all Device Information Set members regardless of class.
            /// </summary>
            DIGCF_ALLCLASSES = 0x04,

            /// <summary>
            /// Return only Device Information Set members that are currently part of the hardware profile.
            /// </summary>
            DIGCF_PROFILE = 0x08,

            /// <summary>
            /// Return only Device Information Set members that expose the specified device interface indicated by the specified interface class Id.
            /// </summary>
            DIGCF_DEVICEINTERFACE = 0x10
        }


        /*
        typedef struct _CM_POWER_DATA {
            DWORD PD_Size;
            DEVICE_POWER_STATE PD_MostRecentPowerState;
            DWORD PD_Capabilities;
            DWORD PD_D1Latency;
            DWORD PD_D2Latency;
            DWORD PD_D3Latency;
            SYSTEM_POWER_STATE PD_PowerStateMapping[PowerSystemMaximum];
            SYSTEM_POWER_STATE PD_DeepestSystemWake;
       } CM_POWER_DATA;
        */
        /// <summary>
        /// Describes the set of power management capabilities of a device object.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CM_POWER_DATA
        {
            /// <summary>
            /// Specifies the size of this structure.
            /// </summary>
            public uint PD_Size;

            /// <summary>
            /// Specifies the system power state with which this device object is currently associated.
            /// The driver must not set this member, except that it can set it to zero.
            /// This value might be PowerSystemWorking if the device object is presently powered on,
            /// presently capable of I/O, and is presently registered to receive power notifications from the system's power state policy owner.
            /// Otherwise, this value might be PowerSystemSleeping1, PowerSystemSleeping2, or PowerSystemSleeping3 if the device is in a sleeping state that is not deeper than its device sleep state mapping,
            /// or PowerSystemShutdown if the device is in a sleeping state.
            /// </summary>
            public uint PD_MostRecentPowerState;

            /// <summary>
            /// Contains a bitwise combination of simple capabilities flags.
            /// </summary>
            public uint PD_Capabilities;

            /// <summary>
            /// Specifies the maximum latency that is acceptable for the system to return the device from the corresponding sleeping state to the fully powered on state.
            /// </summary>
            public uint PD_D1Latency;

            /// <summary>
            /// Specifies the maximum latency that is acceptable for the system to return the device from the corresponding sleeping state to the fully powered on state.
            /// </summary>
            public uint PD_D2Latency;

            /// <summary>
            /// Specifies the maximum latency that is acceptable for the system to return the device from the corresponding sleeping state to the fully powered on state.
            /// </summary>
            public uint PD_D3Latency;

            // where PowerSystemMaximum= 7
            /// <summary>
            /// Specifies the device sleep state that corresponds to each system sleeping state.
            /// Each elements of this array can be one of the following constants:
            /// PowerDeviceD0
            /// PowerDeviceD1
            /// PowerDeviceD2
            /// PowerDeviceD3
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
            public uint[] PD_PowerStateMapping;

            /// <summary>
            /// Specifies the system sleeping state that leaves enough power up to wake the device.
            /// This value might be PowerSystemWorking if the device can wake itself by remaining in the set of its power managed states.
            /// Values PowerSystemSleeping1, PowerSystemSleeping2, and PowerSystemSleeping3 indicate that use of a lower power system state is possible.
            /// </summary>
            public uint PD_DeepestSystemWake;
        }

        /// <summary>
        /// Disposes the object's resources
        /// </summary>
        public void Dispose()
        {
            handleScreenSaverPower?.Dispose();
            handleMonitorPower?.Dispose();
            if (dispatcher != null)
            {
                dispatcher.PostMessage -= DispatcherOnPostMessage;
            }

            dispatcher?.Dispose();
            dispatcher = null;
        }

        private void DispatcherOnPostMessage(ref Message message)
        {
            if (message.Msg == 536) // WM_POWERBROADCAST
            {
                if ((int) message.WParam == 0x8013) // PBT_POWERSETTINGCHANGE
                {
                    var ps = (PowerBroadcastSetting) Marshal.PtrToStructure(message.LParam, typeof(PowerBroadcastSetting));

                    if (ps.PowerSetting == GUID_MONITOR_POWER_ON)
                    {
                        if ((long) ps.DataLength == Marshal.SizeOf(typeof(int)))
                        {
                            OnMonitorOnOfStateChanged();
                        }
                    }

                    if (ps.PowerSetting == GUID_CONSOLE_DISPLAY_STATE)
                    {
                        if ((long) ps.DataLength == Marshal.SizeOf(typeof(int)))
                        {
                            OnMonitorOnOfStateChanged();
                            return;
                        }
                    }
                }
            }
            else if (message.Msg == 0x0112) // WM_SYSCOMMAND
            {
                if (((int) message.WParam & 0xFFF0) == 0xF170)
                {
                    OnMonitorOnOfStateChanged();
                }
            }
        }

        private void OnMonitorOnOfStateChanged()
        {
            var changedAction = MonitorOnOfStateChanged;
            if (changedAction == null)
            {
                return;
            }

            changedAction();
        }

        private List<CM_POWER_DATA> FindMonitorsPowerState()
        {
            var cmPowerDatas = new List<CM_POWER_DATA>();
            using (var hDevInfo = SetupDiGetClassDevs(GUID_DEVCLASS_MONITOR, null, HWND.NULL, DIGCF.DIGCF_PRESENT))
            {
                if (hDevInfo.IsInvalid)
                {
                    return cmPowerDatas;
                }

                // for each monitor
                foreach (var deviceInfoData in SetupDiEnumDeviceInfo(hDevInfo))
                {
                    var deviceInfoData1 = deviceInfoData;

                    var unmanagedPointer = new IntPtr();
                    REG_VALUE_TYPE propertyRegDataType = 0;
                    const uint propertyBufferSize = 255;

                    try
                    {
                        unmanagedPointer = Marshal.AllocHGlobal((int) propertyBufferSize);
                        var getRegistrationProperty = SetupDiGetDeviceRegistryProperty(hDevInfo, ref deviceInfoData1, SPDRP.SPDRP_POWER_DATA, ref propertyRegDataType, unmanagedPointer, propertyBufferSize, out var requiredSize1);
                        if (getRegistrationProperty)
                        {
                            var power = Marshal.PtrToStructure<CM_POWER_DATA>(unmanagedPointer); // PD_MostRecentPowerState
                            cmPowerDatas.Add(power);
                        }
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(unmanagedPointer);
                    }
                }
            }

            return cmPowerDatas;
        }

        /// <summary>
        /// AC power state of all primary displays. This is useful when display power state change notifications are unavailable.
        /// E.g. Citrix client delivers contents into the desktop and desktop connection is shut down when the monitor is turned off.
        /// </summary>
        public bool IsAtLeastOneMonitorOn
        {
            get
            {
                var monitors = FindMonitorsPowerState();

                if (monitors.Count == 0)
                {
                    return true;
                }

                foreach (var monitor in monitors)
                {
                    if (monitor.PD_MostRecentPowerState == 1)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        private void RegisterNotification()
        {
            var hWnd = dispatcher.WindowHandle;

            handleScreenSaverPower = RegisterPowerSettingNotification(hWnd, GUID_MONITOR_POWER_ON, DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);

            handleMonitorPower = RegisterPowerSettingNotification(hWnd, GUID_CONSOLE_DISPLAY_STATE, DEVICE_NOTIFY.DEVICE_NOTIFY_WINDOW_HANDLE);
        }
    }
}
