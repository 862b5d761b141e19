/*
 * Callback for IDevice.ResetStoredDeviceData, receiving the device.
 */
namespace GarmeVan.Modules.Contracts.Devices
{
  public delegate void ResetStoredDeviceDataEventHandler(IDevice device);
}
