namespace GarmeVan.Modules.Devices
{
    public class LarcoMatConfig : SensorConfig
    {
        public int CheckDelayInMilliseconds = 500;
    }
}
