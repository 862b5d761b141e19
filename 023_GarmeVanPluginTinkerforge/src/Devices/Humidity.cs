using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class HumiditySensorData
    {
        public int Humidity;

        public HumiditySensorData()
        {
        }
    }

    /// <summary>
    /// Represents a Tinkerforge humidity sensor.
    /// </summary>
    [Device("Tinkerforge.Humidity")]
    public class Humidity : TinkerforgeSensor<HumiditySensorData, BrickletHumidity>
    {

        public Humidity(DeviceRegistrationData deviceRegistrationData, IContainer container)
          : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Gets the ADC humidity.
        /// </summary>
        [RPC]
        public int AnalogValue
        {
            get
            {
                return bricklet.GetAnalogValue();
            }
        }

        /// <summary>
        /// Gets the humidity.
        /// </summary>
        [RPC]
        public int CurrentHumidity
        {
            get
            {
                return bricklet.GetHumidity();
            }
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.AnalogValue += Bricklet_AnalogValue;
            bricklet.HumidityCallback += Bricklet_HumidityCallback;
            bricklet.SetAnalogValueCallbackPeriod(100);
            bricklet.SetHumidityCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.AnalogValue -= Bricklet_AnalogValue;
            bricklet.HumidityCallback -= Bricklet_HumidityCallback;
            bricklet.SetAnalogValueCallbackPeriod(0);
            bricklet.SetHumidityCallbackPeriod(0);
            base.OnStop();
        }

        #region Event handlers

        /// <summary>
        /// Fires when the humidity changed.
        /// </summary>
        [RPC]
        public event HumidityChangedEventHandler HumidityChanged;

        /// <summary>
        /// Fires when the analog value changed.
        /// </summary>
        [RPC]
        public event AnalogValueChangedEventHandler AnalogValueChanged;

        /// <summary>
        /// Handles the event when the humidity changed.
        /// </summary>
        private void Bricklet_HumidityCallback(BrickletHumidity sender, int humidity)
        {
            HumidityChanged?.Invoke(humidity);
            // Fire device changed event
            FireDataGenerated(new HumiditySensorData { Humidity = humidity });
        }

        /// <summary>
        /// Handles the event when the analog value changed.
        /// </summary>
        private void Bricklet_AnalogValue(BrickletHumidity sender, int value)
        {
            AnalogValueChanged?.Invoke(value);
        }
        #endregion
    }
}
