/*
 * Static command definitions for another device type. Four setters share the header X{Address}S
 * and differ only in the literal digit before the colon. Four response-only definitions share
 * X{Address}A and differ only in the fixed digit that follows it.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands {
    public static class XDotXCommands {
        /// <summary>
        /// Identical in header and parameter template to the command of the same name in
        /// XDotICommands.
        /// </summary>
        public static readonly Command<byte> SetStatusLedBehaviour = new Command<byte>()
            .WithName("SetStatusLedBehaviour")
            .WithHeader("X{Address}S")
            .WithParameter("1:{in:statusLedBehavior:D1:1:4}");

        public static readonly Command<byte> SetLedBrightness = new Command<byte>()
            .WithName("SetLedBrightness")
            .WithHeader("X{Address}S")
            .WithParameter("2:{in:brightness:D1:1:9}");

        public static readonly Command<byte> SetFunctionalityControl = new Command<byte>()
            .WithName("SetFunctionalityControl")
            .WithHeader("X{Address}S")
            .WithParameter("3:{in:functionalityControl:D1:1:4}");

        public static readonly Command<byte> SetPickupSensitivityLevel = new Command<byte>()
            .WithName("SetPickupSensitivityLevel")
            .WithHeader("X{Address}S")
            .WithParameter("4:{in:sensitivity:D1:1:9}");

        /// <summary>
        /// This is response-only, like the three below: it has no header or parameter of its own.
        /// Its response template holds the literal 0 instead of an output placeholder, so it
        /// carries no value. The other three use the literals 3, 4 and 7.
        /// </summary>
        public static readonly Command<object> NoPickupNoAlarm = new Command<object>()
            .WithName("NoPickupNoAlarm")
            .WithResponse(new Command<object>()
                .WithHeader("X{Address}A")
                .WithParameter("0"));

        public static readonly Command<object> PickupNoAlarm = new Command<object>()
            .WithName("PickupNoAlarm")
            .WithResponse(new Command<object>()
                .WithHeader("X{Address}A")
                .WithParameter("3"));

        public static readonly Command<object> NoPickupAlarm = new Command<object>()
            .WithName("NoPickupAlarm")
            .WithResponse(new Command<object>()
                .WithHeader("X{Address}A")
                .WithParameter("4"));

        public static readonly Command<object> PickupAlarm = new Command<object>()
            .WithName("PickupAlarm")
            .WithResponse(new Command<object>()
                .WithHeader("X{Address}A")
                .WithParameter("7"));
    }
}
