/*
 * Plain record of one device's identity, filled from enumeration answers or a bricklet's identity
 * query.
 */
namespace GarmeVan.Plugin.Tinkerforge
{
    public class DeviceIndentity
    {
        public string ConnectedUid;

        public DeviceType DeviceType;

        public byte[] FirmwareVersion;

        public byte[] HardwareVersion;

        public char Position;

        public string Uid;
    }
}
