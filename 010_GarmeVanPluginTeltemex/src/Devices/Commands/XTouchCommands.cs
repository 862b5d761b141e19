/*
 * Holds three setting commands on the X{Address}S header picked by the digits 4, 5 and 6, a
 * command on the X{Address}A header, and one event command.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    public static class XTouchCommands
    {
        public static readonly Command<byte>
            SetTouchSensitivityLowerThreshold = new Command<byte>()
                .WithName(nameof(SetTouchSensitivityLowerThreshold))
                .WithHeader("X{Address}S").WithParameter("4:{in:threshold:D:1:253}"),
            SetTouchSensitivityUpperThreshold = new Command<byte>()
                .WithName(nameof(SetTouchSensitivityUpperThreshold))
                .WithHeader("X{Address}S").WithParameter("5:{in:threshold:D:3:255}"),
            SetTimeValueForValidTouch = new Command<byte>()
                .WithName(nameof(SetTimeValueForValidTouch))
                .WithHeader("X{Address}S").WithParameter("6:{in:time:D:1:255}"),
            SetButtonLedState = new Command<byte>()
                .WithName(nameof(SetButtonLedState))
                .WithHeader("X{Address}A").WithParameter("{in:state:D:0:255}");

        /// <summary>
        /// TouchDetected uses the same X{Address}A header as SetButtonLedState, but as an expected
        /// response with an output placeholder rather than a request.
        /// </summary>
        public static readonly Command<byte>
            TouchDetected = new Command<byte>()
                .WithName(nameof(TouchDetected))
                .WithResponse(new Command<byte>().WithHeader("X{Address}A").WithParameter("{out:*:D}"));
    }
}
