/*
 * Holds four commands on the X{Address}B header, chosen by the leading literal 1 for SetColor, 2
 * for Ramp, 3 for Pulse and 4 for Wave. Each is a chain of fixed literals and named placeholders
 * that Command.GetParameters joins with no separator, so the order of WithParameter calls is the
 * field order of the sent text. None of them declares a response.
 */
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;

namespace GarmeVan.Plugin.Teltemex.Devices.Commands
{
    internal static class XWaveCommands
    {
        public static readonly Command<object>
            SetColor = new Command<object>()
                .WithName(nameof(SetColor))
                .WithHeader("X{Address}B").WithParameter("1").WithParameter("{in:colorNumber:H1:0:16}").WithParameter("{in:red:H2:0:255}").WithParameter("{in:green:H2:0:255}").WithParameter("{in:blue:H2:0:255}");

        public static readonly Command<object>
            Ramp = new Command<object>()
                .WithName(nameof(Ramp))
                .WithHeader("X{Address}B").WithParameter("2").WithParameter("{in:intensity:D2:0:99:0:1}").WithParameter("{in:colorLabel:H1:0:16}").WithParameter("{in:rampTime:D2:0:99}");

        /// <summary>
        /// Pulse repeats the intensity, label and time triple for two colours, split by the literal
        /// 010, and ends with a pulse count and a ramp time.
        /// </summary>
        public static readonly Command<object>
            Pulse = new Command<object>()
                .WithName(nameof(Pulse))
                .WithHeader("X{Address}B").WithParameter("3")
                .WithParameter("{in:color0Intensity:D2:0:99:0:1}").WithParameter("{in:color0Label:H1:0:16}").WithParameter("{in:color0Time:D2:0:99}")
                .WithParameter("010")
                .WithParameter("{in:color1Intensity:D2:0:99:0:1}").WithParameter("{in:color1Label:H1:0:16}").WithParameter("{in:color1Time:D2:0:99}")
                .WithParameter("{in:pulseCount:D2:1:99}").WithParameter("{in:rampTime:D2:2:99}");

        /// <summary>
        /// Wave places the literals 01 and 00 between its placeholders, so moving any call shifts
        /// every later field.
        /// </summary>
        public static readonly Command<object>
            Wave = new Command<object>()
                .WithName(nameof(Wave))
                .WithHeader("X{Address}B").WithParameter("4")
                .WithParameter("{in:color0Intensity:D2:0:99:0:1}").WithParameter("{in:color0Label:H1:0:16}")
                .WithParameter("{in:duration:D2:1:99}")
                .WithParameter("01")
                .WithParameter("{in:animationOption:D1:0:4}")
                .WithParameter("{in:color1Intensity:D2:0:99:0:1}").WithParameter("{in:color1Label:H1:0:16}")
                .WithParameter("00")
                .WithParameter("{in:numberOfLeds:D2:4:99}");
    }
}
