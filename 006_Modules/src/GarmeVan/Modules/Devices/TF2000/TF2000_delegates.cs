/*
 * Declares callback shapes for sensor updates: a range snapshot of eight short fields passed by
 * value, mat press changes, and proximity readings in centimeters with an in-range flag.
 */
namespace GarmeVan.Modules.Devices.TF2000
{
    public struct RangeInfo
    {
        public short CurrRange;
        public short InRange;
        public short InRangePend;
        public short OutRangePend;
        public short pad4;
        public short pad5;
        public short pad6;
        public short pad7;
    }

    public delegate void SensorDataChangedEventHandler(RangeInfo rangeInfo);
    public delegate void MatStateChangedEventHandler(MatSensor mat, bool pressed);
    public delegate void ProximitySensorRangeChangedEventHandler(ProximitySensor mat, float rangeInCentimeters, bool isInRange);

}
