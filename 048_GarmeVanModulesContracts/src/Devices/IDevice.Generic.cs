/*
 * Typed form of IDevice that exposes a constant configuration; TDeviceConfig needs a parameterless
 * constructor.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Devices
{
  [RPC(LifeTimeName = "garmeVan.io.devices.device")]
  public interface IDevice<TDeviceConfig> : IDevice where TDeviceConfig : new()
  {
    [RPC(CacheType = CacheType.Constant)]
    TDeviceConfig DeviceConfig { get; }
  }
}
