/*
 * Registry of devices. It registers from DeviceRegistrationData singly or in batches, sync or
 * async, finds devices by name or type, and raises Registered and Unregistered events. The
 * attributes include SensorLogLevel and DeviceStartMode in the JavaScript proxy.
 */
using JsonRPC;
using GarmeVan.Common;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Devices
{
  [RPC(LifeTimeName = "garmeVan.io.devices")]
  [RPCIncludeEnumInJavaScriptProxy(typeof(SensorLogLevel))]
  [RPCIncludeEnumInJavaScriptProxy(typeof(DeviceStartMode))]
  public interface IDevices
  {
    [RPC] IDevice[] All { get; }

    [RPC]
    string[] DeviceTypes { get; }

    [RPC]
    event DeviceRegisteredEventHandler Registered;

    [RPC]
    event DeviceUnregisteredEventHandler Unregistered;

    /// <summary>
    /// throwWhenDeviceExists defaults to true, and every Register variant takes it.
    /// </summary>
    [RPC]
    IDevice RegisterDevice(DeviceRegistrationData deviceConfig, bool throwWhenDeviceExists = true);

    [RPC]
    Task<IDevice> RegisterDeviceAsync(DeviceRegistrationData deviceConfig, bool throwWhenDeviceExists = true);


    
    [RPC]
    IDevice[] RegisterDevices(DeviceRegistrationData[] deviceConfigs, bool throwWhenDeviceExists = true);

    [RPC]
    Task<IDevice[]> RegisterDevicesAsync(DeviceRegistrationData[] deviceConfigs, bool throwWhenDeviceExists = true);

    [RPC]
    void UnregisterDevice(IDevice device);

    /// <summary>
    /// FindByName returns one device, while FindByType returns an array because several devices may
    /// share a type.
    /// </summary>
    [RPC]
    IDevice FindByName(string name);

    [RPC]
    IDevice[] FindByType(string type);

    [RPC]
    void LoadDeviceAssembly(string filePath);

    [RPC(CacheType = CacheType.Constant)]
    DeviceIdentificator[] ComPortInfos { get; }

    [RPC(CacheType = CacheType.Constant)]
    KeyboardDeviceIdentificator[] KeyboardInfos { get; }

    /// <summary>
    /// Registry-wide counterpart to IDevice.TriggerResetStoredDeviceData.
    /// </summary>
    [RPC]
    void ResetStoredDeviceData();
  }
}
