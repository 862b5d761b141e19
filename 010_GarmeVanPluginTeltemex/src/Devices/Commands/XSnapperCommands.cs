/*
 * Holds four setting commands that share the X{Address}S header and are told apart by the leading
 * digit 1 to 4 of their parameter text, and four event commands that send nothing and wait for one
 * X{Address}A reply with a fixed value.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    public static class XSnapperCommands
    {
        /// <summary>
        /// These commands declare no responses, so a context built on one of them starts out
        /// finished and accepts no frames.
        /// </summary>
        public static readonly Command<byte>
            SetStatusLedBehaviour = new Command<byte>()
                .WithName(nameof(SetStatusLedBehaviour))
                .WithHeader("X{Address}S").WithParameter("1:{in:statusLedBehavior:D1:1:4}"),
            SetLedBrightness = new Command<byte>()
                .WithName(nameof(SetLedBrightness))
                .WithHeader("X{Address}S").WithParameter("2:{in:brightness:D1:1:9}"),
            SetFunctionalityControl = new Command<byte>()
                .WithName(nameof(SetFunctionalityControl))
                .WithHeader("X{Address}S").WithParameter("3:{in:functionalityControl:D1:1:4}"),
            SetLedBlinkPatternForPickup = new Command<byte>()
                .WithName(nameof(SetLedBlinkPatternForPickup))
                .WithHeader("X{Address}S").WithParameter("4:{in:sensitivity:D:1:10}");

        /// <summary>
        /// The event commands differ only in the fixed value after the header, 0, 3, 4 or 7, so
        /// that value alone decides which of them a frame matches.
        /// </summary>
        public static readonly Command<object>
            PlacedBack = new Command<object>()
                .WithName(nameof(PlacedBack))
                .WithResponse(new Command<object>().WithHeader("X{Address}A").WithParameter("0")),
            PickedUp = new Command<object>()
                .WithName(nameof(PickedUp))
                .WithResponse(new Command<object>().WithHeader("X{Address}A").WithParameter("3")),
            PlacedBackAlarm = new Command<object>()
                .WithName(nameof(PlacedBackAlarm))
                .WithResponse(new Command<object>().WithHeader("X{Address}A").WithParameter("4")),
            PickedUpAlarm = new Command<object>()
                .WithName(nameof(PickedUpAlarm))
                .WithResponse(new Command<object>().WithHeader("X{Address}A").WithParameter("7"));
    }
}
