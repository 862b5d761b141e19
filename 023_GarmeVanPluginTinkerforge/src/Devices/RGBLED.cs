/*
 * Exposes an RGB LED bricklet as a device whose only member is a Color property. Reading it
 * queries the current red, green and blue bytes, and writing it sends them to the bricklet.
 */
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;
using JsonRPC;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Constructed in r, g, b order even though the fields are declared B, G, R. Positional
    /// construction follows the parameters, not the field order.
    /// </summary>
    public class ColorRGB
    {
        public byte B;
        public byte G;
        public byte R;

        public ColorRGB(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }
    }

    [Device("Tinkerforge.RGBLED")]
    public class RGBLED : TinkerforgeDevice<BrickletRGBLED>
    {
        public RGBLED(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        [RPC]
        public ColorRGB Color
        {
            get
            {
                bricklet.GetRGBValue(out byte _red, out byte _green, out byte _blue);
                return new ColorRGB(_red, _green, _blue);
            }
            set => bricklet.SetRGBValue(value.R, value.G, value.B);
        }
    }
}
