/*
 * Static command definitions for one device type, each built with the fluent Command builder. Each
 * has a header template that carries the device address and may have parameter templates. The
 * entries with only a response template describe messages that come from the device, not messages
 * sent to it.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands {
    public static class XDotICommands {
        public static readonly Command<byte> SetStatusLedBehaviour = new Command<byte>()
            .WithName("SetStatusLedBehaviour")
            .WithHeader("X{Address}S")
            .WithParameter("1:{in:statusLedBehavior:D1:1:4}");

        public static readonly Command<byte> SetOutputDeviceState = new Command<byte>()
            .WithName("SetOutputDeviceState")
            .WithHeader("X{Address}A")
            .WithParameter("1:{in:state:D1:0:1}");

        /// <summary>
        /// ButtonLedOff and ButtonLedOn share this header but carry one fixed literal. This command
        /// instead takes four named inputs in its parameter templates.
        /// </summary>
        public static readonly Command<object> ControlButtonLed = new Command<object>()
            .WithName("ControlButtonLed")
            .WithHeader("X{Address}B")
            .WithParameter("{in:mode:D1:1:4}")
            .WithParameter("{in:brightnessStartValue:D2:0:99:0:1}")
            .WithParameter("{in:brightnessEndValue:D2:0:99:0:1}")
            .WithParameter("{in:duration:D2:0:99:0:1}");

        public static readonly Command<object> ButtonLedOff = new Command<object>()
            .WithName("ButtonLedOff")
            .WithHeader("X{Address}B")
            .WithParameter("2");
        
        public static readonly Command<object> ButtonLedOn = new Command<object>()
            .WithName("ButtonLedOn")
            .WithHeader("X{Address}B")
            .WithParameter("1");

        /// <summary>
        /// Has no header of its own. It has only a response template, whose single output
        /// placeholder carries the reported state.
        /// </summary>
        public static readonly Command<byte> InputDeviceStateChanged =
            new Command<byte>()
                .WithName("InputDeviceStateChanged")
                .WithResponse(new Command<byte>()
                    .WithHeader("X{Address}A")
                    .WithParameter("{out:*:D1}"));
    }
}
