namespace GarmeVan.Modules.Devices
{
    public class LarcoProximityConfig : SensorConfig
    {
        public float MaxRangeInCentimeters = 91.44f;
        public float MinRangeInCentimeters = 35.56f;
        public int CheckDelayInMilliseconds = 500;
    }
}
