/*
 * Lifecycle states of a device: transitional Starting and Stopping, settled Started and Stopped,
 * plus Error.
 */
namespace GarmeVan.Modules.Contracts.Devices
{
  public enum DeviceState
  {
    Stopping,
    Stopped,
    Starting,
    Started,
    Error
  }
}
