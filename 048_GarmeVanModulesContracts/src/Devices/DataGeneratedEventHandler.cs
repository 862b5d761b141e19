/*
 * Callback carrying the sensor and its new data, typed by TSensorData.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Devices
{
  public delegate void DataGeneratedEventHandler<TSensorData>(ISensor sensor, TSensorData data);
}
