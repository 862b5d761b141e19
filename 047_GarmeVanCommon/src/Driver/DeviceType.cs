namespace GarmeVan.Common.Driver
{
    public enum DeviceType
    {
        FILE_DEVICE_KEYBOARD = 0x0000000B
    }
}
