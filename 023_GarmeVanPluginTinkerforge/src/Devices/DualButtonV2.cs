using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;


namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Represents a Tinkerforge button bricklet with two switches version 2.
    /// </summary>
    [Device("Tinkerforge.DualButtonV2")]
    public class DualButtonV2 : TinkerforgeSensor<DualButtonSensorData, BrickletDualButtonV2>
    {

        public DualButtonV2(DeviceRegistrationData deviceRegistrationData, IContainer container)
          : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Gets the state of the button.
        /// </summary>
        [RPC]
        public DualButtonState ButtonState
        {
            get
            {
                byte buttonL, buttonR;
                bricklet.GetButtonState(out buttonL, out buttonR);
                return new DualButtonState(buttonL, buttonR);
            }
        }

        /// <summary>
        /// Gets or sets the state of the Led.
        /// </summary>
        [RPC]
        public DualButtonLedState LedState
        {
            get
            {
                byte ledL, ledR;
                bricklet.GetLEDState(out ledL, out ledR);
                return new DualButtonLedState(ledL, ledR);
            }
            set
            {
                bricklet.SetLEDState(value.LedL, value.LedR);
            }
        }

        /// <inheritdoc />
        protected override void OnStart()
        {
            base.OnStart();
            bricklet.StateChangedCallback += Bricklet_StateChangedCallback;
            bricklet.SetStateChangedCallbackConfiguration(true);
        }

        /// <inheritdoc />
        protected override void OnStop()
        {
            bricklet.StateChangedCallback -= Bricklet_StateChangedCallback;
            bricklet.SetStateChangedCallbackConfiguration(false);
            base.OnStop();
        }

        #region Event handlers

        /// <summary>
        /// Fires when the button state changed.
        /// </summary>
        [RPC]
        public event DualButtonStateChangedEventHandler ButtonStateChanged;

        /// <summary>
        /// Handles the event when the state changed
        /// </summary>
        private void Bricklet_StateChangedCallback(BrickletDualButtonV2 sender, byte buttonL, byte buttonR, byte ledL, byte ledR)
        {
            DualButtonState buttonState = new DualButtonState(buttonL, buttonR);
            DualButtonLedState ledState = new DualButtonLedState(ledL, ledR);

            // Fire event
            ButtonStateChanged?.Invoke(buttonState);

            // Fire device changed event
            FireDataGenerated(new DualButtonSensorData { ButtonState = buttonState, LedState = ledState });
        }
        #endregion
    }
}
