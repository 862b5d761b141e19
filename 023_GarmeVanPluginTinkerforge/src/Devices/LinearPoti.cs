/*
 * Exposes a linear potentiometer bricklet as a sensor. On start it attaches handlers for the
 * position and analog-value callbacks and sets both callback periods to 100; on stop it detaches
 * them and sets both periods to 0. Each position callback raises PositionChanged and also feeds
 * the sensor data stream. Analog values only raise AnalogValueChanged. The Position and
 * AnalogValue properties query the bricklet directly.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    /// <summary>
    /// Sensor payload that holds only the position; the analog value never goes into it.
    /// </summary>
    public class LinearPotiSensorData
    {
        public int Position;
    }

    [Device("Tinkerforge.LinearPoti")]
    public class LinearPoti : TinkerforgeSensor<LinearPotiSensorData, BrickletLinearPoti>
    {
        public LinearPoti(
            DeviceRegistrationData deviceRegistrationData,
            IContainer container
            ) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.AnalogValueCallback += Bricklet_AnalogValueCallback;
            bricklet.PositionCallback += Bricklet_PositionCallback;

            // The periods are set after the handlers are attached, so the handlers are already in
            // place when periodic callbacks begin. In the Tinkerforge API, a period of 100 means
            // one callback per 100 milliseconds.
            bricklet.SetAnalogValueCallbackPeriod(100);
            bricklet.SetPositionCallbackPeriod(100);
        }


        protected override void OnStop()
        {
            bricklet.AnalogValueCallback -= Bricklet_AnalogValueCallback;
            bricklet.PositionCallback -= Bricklet_PositionCallback;

            // A period of 0 switches the periodic callbacks off, which undoes OnStart before the
            // base stop step runs.
            bricklet.SetAnalogValueCallbackPeriod(0);
            bricklet.SetPositionCallbackPeriod(0);
            base.OnStop();
        }

        #region Properties

        [RPC]
        public int Position
        {
            get => bricklet.GetPosition();
        }

        [RPC]
        public int AnalogValue
        {
            get => bricklet.GetAnalogValue();
        }

        #endregion

        #region Events
        /// <summary>
        /// This callback is triggered if the AnalogValueCallbackPeriod is set to a non-zero value.
        /// </summary>
        [RPC]
        public event AnalogValueChangedEventHandler? AnalogValueChanged;

        [RPC]
        public event PositionChangedEventHandler? PositionChanged;


        private void Bricklet_PositionCallback(BrickletLinearPoti sender, int position)
        {
            PositionChanged?.Invoke(position);
            // Each callback builds a new data object, so the data stream gets one entry per
            // position callback.
            FireDataGenerated(new LinearPotiSensorData { Position = position });
        }

        private void Bricklet_AnalogValueCallback(BrickletLinearPoti sender, int value)
        {
            // Analog values reach only this event and are never passed to FireDataGenerated.
            AnalogValueChanged?.Invoke(value);
        }
        #endregion
    }
}
