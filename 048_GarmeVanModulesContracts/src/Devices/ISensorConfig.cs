/*
 * Sensor settings; only the log level belongs to this contract.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Devices
{
  public interface ISensorConfig
  {
    SensorLogLevel LogLevel { get; }
  }
}
