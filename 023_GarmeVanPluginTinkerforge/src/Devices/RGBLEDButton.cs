/*
 * Wraps an RGB LED button bricklet as a sensor that reports the button state and lets the LED
 * color be read or set. OnStart hooks the state-change callback and OnStop removes it. Each change
 * raises PressStateChanged and emits a ButtonSensorData carrying the same flag.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class ButtonSensorData
    {
        public bool IsPressed;
    }

    [Device("Tinkerforge.RGBLEDButton")]
    public class RGBLEDButton : TinkerforgeSensor<ButtonSensorData, BrickletRGBLEDButton>
    {
        public RGBLEDButton(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.ButtonStateChangedCallback += ButtonStateChangedCallback;
        }

        protected override void OnStop()
        {
            bricklet.ButtonStateChangedCallback -= ButtonStateChangedCallback;
            base.OnStop();
        }

        [RPC]
        public ColorRGB Color
        {
            get
            {
                // Returns the shared ColorRGB type, so the color has the same shape as on the
                // plain RGB LED device.
                bricklet.GetColor(out var red, out var green, out var blue);
                return new ColorRGB(red, green, blue);
            }
            set => bricklet.SetColor(value.R, value.G, value.B);
        }

        [RPC]
        public bool IsPressed => bricklet.GetButtonState() == 0;

        [RPC]
        public event ButtonPressStateChangedEventHandler PressStateChanged;

        private void ButtonStateChangedCallback(BrickletRGBLEDButton sender, byte state)
        {
            var isPressed = state == 0;
            PressStateChanged?.Invoke(isPressed);
            FireDataGenerated(new ButtonSensorData { IsPressed = isPressed });
        }
    }
}
