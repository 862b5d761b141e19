/*
 * Holds connection settings for a PAX device as plain get/set properties over private fields, with
 * no validation or logic of its own.
 */
using Connection.Layer.Csharp.Lib.src;
using MPos.ConnectionLayer;

namespace GarmeVan.Modules.Devices;

public class PAXDeviceConfig : HardwareDeviceConfig
{
    private string _ipAddress;
    private string _macAddress;
    private int _ipPort;
    /// <summary>
    /// Nullable, so it stays null until a caller assigns a communication type.
    /// </summary>
    private CommDeviceType? _commDeviceType;
    private DllConfiguration _dllconfiguration;
    /// <summary>
    /// Defaults to PAX, but the public setter can replace it.
    /// </summary>
    private DeviceIdentifier _deviceIdentifier = DeviceIdentifier.PAX;

    public DeviceIdentifier DeviceIdentifier { get => _deviceIdentifier; set => _deviceIdentifier = value; }

    public string IpAddress { get => _ipAddress; set => _ipAddress = value; }

    public string MacAddress { get => _macAddress; set => _macAddress = value; }

    public int IpPort { get => _ipPort; set => _ipPort = value; }

    public CommDeviceType? CommDeviceType { get => _commDeviceType; set => _commDeviceType = value; }

    public DllConfiguration DllConfiguration { get => _dllconfiguration; set => _dllconfiguration = value; }
}
