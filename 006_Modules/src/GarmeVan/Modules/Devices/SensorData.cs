/*
 * Plain records, one per sensor kind, each holding a reading in public fields, plus
 * VideoMotionConfig, which extends SensorConfig with a capture device name, a motion threshold and
 * a frame rate.
 */
namespace GarmeVan.Modules.Devices
{
    public class EmulatedKeyboardSensorData
    {
        public EmulatedKey[] Keys;
        public string Text;
    }

    public class LarcoMatSensorData
    {
        public bool IsPressed;
    }

    public class MotionSensorData
    {
        public float MotionLevel;
    }

    public class ProximitySensorData
    {
        public bool IsInRange;
        public float RangeInCentimeters;
    }

    public class SerialPortSensorData
    {
        public string Data;
    }

    public class VideoMotionConfig : SensorConfig
    {
        public string DeviceName;
        public float MotionThreshold;
        public int FrameRate;
    }
}
