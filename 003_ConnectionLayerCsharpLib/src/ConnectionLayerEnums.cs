namespace MPos.ConnectionLayer
{
    // Enums of the native connection layer that PAXDevice casts to int into ConnectRequest;
    // their numbers are the native library's (not in the repo).
    public enum CommDeviceType
    {
        CommDeviceSerial,
        CommDeviceUSB,
        CommDeviceSocks,
        CommDeviceFlash
    }

    public enum DeviceIdentifier
    {
        PAX
    }

    // Only named for the JavaScript proxy; the members are the native library's.
    public enum MobilePosConnectionType
    {
    }

    public enum MobilePosTransportProtocol
    {
    }
}
