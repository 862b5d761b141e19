/*
 * Holds a plug-and-play device's identifiers and caption. It also supplies equality comparers:
 * devices count as equal when their DeviceId values match, and volumes when their DriveLetter
 * values match. These comparers let both types be used as keys in hash-based sets and
 * dictionaries.
 */
using System;
using System.Collections.Generic;

namespace GarmeVan.Modules.Contracts.PlugAndPlay
{
    public class DeviceInfo
    {
        public DeviceInfo(string deviceId, string caption, string hardwareID, Guid classGuid, bool isStorageDevice)
        {
            this.Caption = caption;
            this.DeviceId = deviceId;
            this.HardwareId = hardwareID;
            this.ClassGuid = classGuid;
            this.IsStorageDevice = isStorageDevice;
        }

        public string HardwareId;
        public string DeviceId;

        public bool IsStorageDevice;
        public Guid ClassGuid;

        public string Caption;
    }

    public class DeviceInfoComparer : IEqualityComparer<DeviceInfo>
    {
        public bool Equals(DeviceInfo x, DeviceInfo y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null)
                return false;
            if (y == null)
                return false;
            return x.DeviceId == y.DeviceId;
        }

        public int GetHashCode(DeviceInfo obj)
        {
            // Needs a non-null device with a non-null DeviceId, because the hash is read from it
            // directly.
            return obj.DeviceId.GetHashCode();
        }
    }

    public class VolumeInfoComparer : IEqualityComparer<VolumeInfo>
    {
        public bool Equals(VolumeInfo x, VolumeInfo y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null)
                return false;
            if (y == null)
                return false;
            // Volumes are equal by DriveLetter alone, which matches the hash below so that equal
            // volumes hash alike.
            return x.DriveLetter == y.DriveLetter;
        }

        public int GetHashCode(VolumeInfo obj)
        {
            return obj.DriveLetter.GetHashCode();
        }
    }
}
