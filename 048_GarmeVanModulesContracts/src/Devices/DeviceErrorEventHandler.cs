/*
 * Callbacks for device registration, unregistration and errors; the registration pair also carries
 * name and type strings.
 */
using System;

namespace GarmeVan.Modules.Contracts.Devices
{
  public delegate void DeviceRegisteredEventHandler(IDevice device, string name, string type);

  public delegate void DeviceUnregisteredEventHandler(IDevice device, string name, string type);

  public delegate void DeviceErrorEventHandler(IDevice device, Exception exception);
}
