/*
 * A device acting as a sensor, with its config and an untyped raw-data event.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Devices
{
  public interface ISensor : IDevice
  {
    [RPC]
    ISensorConfig SensorConfig { get; }

    event DataGeneratedEventHandler<object> RawDataGenerated;
  }
}
