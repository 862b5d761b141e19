using System;
using System.Collections.Generic;
using System.Management;
using GarmeVan.Modules.Contracts.PlugAndPlay;

namespace GarmeVan.Modules.PlugAndPlay
{
    /// <summary>Takes a snapshot of the plug-and-play devices present (WMI Win32_PnPEntity).</summary>
    public static class PlugAndPlayDeviceGetter
    {
        /// <summary>The disk drive device setup class: such devices are storage devices.</summary>
        private static readonly Guid DiskDriveClassGuid = new Guid("4d36e967-e325-11ce-bfc1-08002be10318");

        public static DeviceInfo[] GetPlugAndPlayDevices()
        {
            var devices = new List<DeviceInfo>();
            using var searcher = new ManagementObjectSearcher("SELECT DeviceID, Caption, HardwareID, ClassGuid FROM Win32_PnPEntity");
            using var results = searcher.Get();
            foreach (ManagementBaseObject entity in results)
            {
                using (entity)
                {
                    var hardwareIds = entity["HardwareID"] as string[];
                    Guid.TryParse(entity["ClassGuid"] as string, out var classGuid);
                    devices.Add(new DeviceInfo(entity["DeviceID"] as string, entity["Caption"] as string,
                        hardwareIds != null && hardwareIds.Length > 0 ? hardwareIds[0] : null, classGuid, classGuid == DiskDriveClassGuid));
                }
            }
            return devices.ToArray();
        }
    }
}
