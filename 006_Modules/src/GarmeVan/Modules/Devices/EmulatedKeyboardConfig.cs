/*
 * Settings for the emulated keyboard: the marker id, when buffered keys flush, and whether the
 * termination key is kept.
 */
namespace GarmeVan.Modules.Devices
{
    public class EmulatedKeyboardConfig : HardwareSensorConfig
    {
        public uint? DeviceId;
        public bool OmitTerminationChar;
        public double WaitForInputTimeoutInMilliseconds = 500;
        public int? TerminationChar;
    }
}
