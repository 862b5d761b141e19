/*
 * Holds the templates for a third device: three settings under header X{Address}S, numbered 1, 3
 * and 5, plus MotionDetected, a response matched by the A-suffixed header with one unnamed out
 * field.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    public static class XEye300Commands
    {
        public static readonly Command<byte> SetStatusLedBehaviour = new Command<byte>().WithName(nameof(SetStatusLedBehaviour)).WithHeader("X{Address}S").WithParameter("1:{in:statusLedBehavior:D:1:4}");
        public static readonly Command<byte> SetMeasurementDuration = new Command<byte>().WithName(nameof(SetMeasurementDuration)).WithHeader("X{Address}S").WithParameter("3:{in:duration:D:1:250}");
        public static readonly Command<byte> SetSizeDetectionArea = new Command<byte>().WithName(nameof(SetSizeDetectionArea)).WithHeader("X{Address}S").WithParameter("5:{in:size:D:1:125}");

        /// <summary>
        /// Same shape as PresenceDetected in XEye100Commands.
        /// </summary>
        public static readonly Command<byte> MotionDetected = new Command<byte>().WithName(nameof(MotionDetected)).WithResponse(new Command<byte>().WithHeader("X{Address}A").WithParameter("{out:*:D}"));
    }
}
