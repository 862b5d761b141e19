/*
 * Callback for IDevice.StateChanged, carrying the device and its new state.
 */
namespace GarmeVan.Modules.Contracts.Devices
{
  public delegate void DeviceStateEventHandler(IDevice device, DeviceState state);
}
