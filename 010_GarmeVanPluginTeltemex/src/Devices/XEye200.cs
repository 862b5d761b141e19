/*
 * Data types for another sensor: a raw distance reading with noise, signal and error status, and a
 * zone presence result.
 */
namespace GarmeVan.Plugin.Teltemex.Devices
{
	public class XEye200RawSensorData
	{
		
		public byte ErrorStatus;

		
		public ushort Centimeter;

		
		public ushort NoiseLevel;

		
		public ushort SignalLevel;
	}

	
	public class XEye200PersonInZoneSensorData
	{
		
		public bool PersonDetected;

		
		public byte? Zone;
	}
}
