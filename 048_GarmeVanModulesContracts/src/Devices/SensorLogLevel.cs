/*
 * Sensor logging detail, from None through DataGenerated to DataGeneratedDetails.
 */
namespace GarmeVan.Modules.Contracts.Devices
{
  public enum SensorLogLevel
  {
    None,
    DataGenerated,
    DataGeneratedDetails,
  }
}
