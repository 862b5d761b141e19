/*
 * Defines two commands that send nothing and expect an XR frame and then an X{Address}A frame
 * whose fixed value, 1 or 0, tells them apart.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    public static class XRangeCommands
    {
        /// <summary>
        /// Both responses are added without a group name, so if they share the default group the XR
        /// frame must come before the X frame.
        /// </summary>
        public static readonly Command<byte>
            PickUp = new Command<byte>()
                .WithName(nameof(PickUp))
                .WithResponse(new Command<byte>().WithHeader("XR").WithParameter("PU{out:*:D3}"))
                .WithResponse(new Command<byte>().WithHeader("X{Address}A").WithParameter("1")),
            PlaceBack = new Command<byte>()
                .WithName(nameof(PlaceBack))
                .WithResponse(new Command<byte>().WithHeader("XR").WithParameter("PB{out:*:D3}"))
                .WithResponse(new Command<byte>().WithHeader("X{Address}A").WithParameter("0"));
    }
}
