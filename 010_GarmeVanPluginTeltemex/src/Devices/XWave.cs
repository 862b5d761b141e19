/*
 * Drives a light device that produces no sensor data. Initialization converts each configured HSL
 * color string to RGB. It then stores the result in the color slot numbered by the string's
 * position in the list. The four RPC methods each pack their arguments into a dictionary keyed by
 * argument name and pass it to the matching XWaveCommands entry. SetColor is also the path that
 * initialization uses.
 */
using System;
using System.Collections.Generic;
using DryIoc;
using GarmeVan.Common.Colors;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices.Commands;

namespace GarmeVan.Plugin.Teltemex.Devices
{
    public class XWaveConfiguration : TeltemexDeviceConfiguration
    {
        public string[] Colors { get; set; }
    }
    
    [TeltemexDevice("XWave")]
    [TeltemexProductCode("XWL5.+")]
    [TeltemexProductCode("XWL9.+")]
    [TeltemexProductCode("XWDL.+")]
    public class XWave : TeltemexDevice<XWaveConfiguration>
    {
        public XWave(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        { }

        protected override void OnInitializeDevice(XWaveConfiguration config)
        {
            byte colorCounter = 0;
            // A missing Colors array sends nothing. Otherwise colors go to slots 0, 1, 2 and so
            // on, in list order.
            foreach (var colorString in config.Colors ?? Array.Empty<string>())
            {
                // Slots 0 to 16 are allowed. The eighteenth string throws here, after the first
                // seventeen colors have already been sent. The counter never goes above 17, so the
                // byte cannot overflow.
                if (colorCounter > 16)
                {
                    throw new ArgumentException("Unable to set more than 17 colors.");
                }
                HslColor color = default;
                if (HslColor.TryParse(colorString, out color))
                {
                    RgbColor rgbColor = color.ToRGB();
                    SetColor(colorCounter, rgbColor.Red, rgbColor.Green, rgbColor.Blue);
                }
                else
                {
                    // A string that cannot be parsed stops initialization at this point. Colors
                    // earlier in the list have already been sent, and later ones are not sent.
                    throw new ArgumentException($"Unable to convert '{colorString}' into a valid color value.");
                }
                colorCounter++;
            }
        }

        [RPC]
        public void Ramp(float intensity, int colorLabel, int rampTime)
        {
            // The argument values are boxed as they are, as float or int, with no range check
            // here.
            ExecuteAsync(XWaveCommands.Ramp, new Dictionary<string, object>
            {
                {"intensity", intensity},
                {"colorLabel", colorLabel},
                {"rampTime", rampTime}
            });
        }
        
        [RPC]
        public void Pulse(float color0Intensity, int color0Label, int color0Time, float color1Intensity, int color1Label, int color1Time, int pulseCount, int rampTime)
        {
            ExecuteAsync(XWaveCommands.Pulse, new Dictionary<string, object>
            {
                { "color0Intensity", color0Intensity },
                { "color0Label", color0Label },
                { "color0Time", color0Time },
                { "color1Intensity", color1Intensity },
                { "color1Label", color1Label },
                { "color1Time", color1Time },
                { "pulseCount", pulseCount },
                { "rampTime", rampTime }
            });
        }

        [RPC]
        public void Wave(float color0Intensity, int color0Label, int duration, int animationOption, float color1Intensity, int color1Label, int numberOfLeds)
        {
            ExecuteAsync(XWaveCommands.Wave, new Dictionary<string, object>
            {
                { "color0Intensity", color0Intensity },
                { "color0Label", color0Label },
                { "duration", duration },
                { "animationOption", animationOption },
                { "color1Intensity", color1Intensity },
                { "color1Label", color1Label },
                { "numberOfLeds", numberOfLeds }
            });
        }
        
        [RPC]
        public void SetColor(int colorNumber, int red, int green, int blue)
        {
            ExecuteAsync(XWaveCommands.SetColor, new Dictionary<string, object>
            {
                { "colorNumber", colorNumber },
                { "red", red },
                { "green", green },
                { "blue", blue }
            });
        }
    }
}
