/*
 * Builds the command templates for one device type as reusable Command<byte> objects. Each chains
 * a name, a header containing an {Address} placeholder and one or more parameter fragments.
 * PresenceDetected differs: it wraps its template with WithResponse to describe an incoming
 * message instead.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    public static class XEye100Commands
    {
        /// <summary>
        /// Each zone takes two consecutive parameter numbers starting at 10, lower first: zone 0
        /// gives 10, zone 2 gives 14. zone * 2 is computed as int, so zone 255 yields 520 rather
        /// than wrapping.
        /// </summary>
        public static Command<byte> MakeSetDistanceZoneLowerValue(byte zone)
        {
            return new Command<byte>().WithName("SetDistanceZoneLowerValue").WithHeader("X{Address}S").WithParameter($"{10 + zone * 2}").WithParameter(":{in:value:D:1:255}");
        }

        /// <summary>
        /// Pairs with the lower-value builder: for zone 1 this yields 13, next to its 12.
        /// </summary>
        public static Command<byte> MakeSetDistanceZoneUpperValue(byte zone)
        {
            return new Command<byte>().WithName("SetDistanceZoneUpperValue").WithHeader("X{Address}S").WithParameter($"{10 + zone * 2 + 1}").WithParameter(":{in:value:D:1:255}");
        }
        
        public static readonly Command<byte> SetStatusLedBehaviour = new Command<byte>().WithName(nameof(SetStatusLedBehaviour)).WithHeader("X{Address}S").WithParameter("1:{in:statusLedBehavior:D:1:4}");
        public static readonly Command<byte> SetOutputMode = new Command<byte>().WithName(nameof(SetOutputMode)).WithHeader("X{Address}S").WithParameter("4:{in:outputMode:D:1:2}");
        public static readonly Command<byte> SetSampleInterval = new Command<byte>().WithName(nameof(SetSampleInterval)).WithHeader("X{Address}S").WithParameter("5:{in:interval:D:1:250}");

        /// <summary>
        /// Has no header of its own; the inbound template under WithResponse uses the A suffix and
        /// a single unnamed out field.
        /// </summary>
        public static readonly Command<byte> PresenceDetected = new Command<byte>().WithName(nameof(PresenceDetected)).WithResponse(new Command<byte>().WithHeader("X{Address}A").WithParameter("{out:*:D}"));
    }
}
