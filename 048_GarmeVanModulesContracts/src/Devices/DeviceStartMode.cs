using JsonRPC;

namespace GarmeVan.Modules.Contracts.Devices
{
  public enum DeviceStartMode
  {
    /// <summary>
    /// Automatically start the device and throw an exception if it fails.
    /// </summary>
    AutomaticAndFailOnError,
    /// <summary>
    /// Automatically start the device and ignore errors.
    /// </summary>
    AutomaticAndIgnoreErrors,
    /// <summary>
    /// Start the device manually.
    /// </summary>
    Manual
  }
}
