/*
 * Device configuration for sensors, adding a sensor log level.
 */
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Plugin.Teltemex
{
	public class TeltemexSensorConfiguration : TeltemexDeviceConfiguration, ISensorConfig
	{
		public SensorLogLevel LogLevel { get; set; }
	}
}
