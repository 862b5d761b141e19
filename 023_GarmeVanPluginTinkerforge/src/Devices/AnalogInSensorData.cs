/*
 * Sensor payload holding one raw analog reading as an int.
 */
namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class AnalogInSensorData
    {
        public int AnalogValue;
    }
}
