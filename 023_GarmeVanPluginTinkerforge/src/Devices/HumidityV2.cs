using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class HumidityV2SensorData : HumiditySensorData
    {
        public int Temperature;

        public HumidityV2SensorData()
        {
        }
    }

    /// <summary>
    /// Represents a Tinkerforge humidity sensor bricklet.
    /// </summary>
    [Device("Tinkerforge.HumidityV2")]
    public class HumidityV2 : TinkerforgeSensor<HumidityV2SensorData, BrickletHumidityV2>
    {

        public HumidityV2(DeviceRegistrationData deviceRegistrationData, IContainer container)
          : base(deviceRegistrationData, container)
        {
        }

        /// <summary>
        /// Gets the temperature.
        /// </summary>
        [RPC]
        public int Temperature
        {
            get
            {
                return bricklet.GetTemperature();
            }
        }

        /// <summary>
        /// Gets the humidity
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
            bricklet.TemperatureCallback += Bricklet_TemperatureCallback;
            bricklet.HumidityCallback += Bricklet_HumidityCallback;
            bricklet.SetHumidityCallbackConfiguration(100, true, 'x', 0, 0);
            bricklet.SetTemperatureCallbackConfiguration(100, true, 'x', 0, 0);
        }

        protected override void OnStop()
        {
            bricklet.TemperatureCallback -= Bricklet_TemperatureCallback;
            bricklet.HumidityCallback -= Bricklet_HumidityCallback;
            bricklet.SetHumidityCallbackConfiguration(0, true, 'x', 0, 0);
            bricklet.SetTemperatureCallbackConfiguration(0, true, 'x', 0, 0);
            base.OnStop();
        }

        #region Event handlers

        /// <summary>
        /// Fires when the humidity changed.
        /// </summary>
        [RPC]
        public event HumidityChangedEventHandler HumidityChanged;

        /// <summary>
        /// Fires when the temperature changed.
        /// </summary>
        [RPC]
        public event TemperatureChangedEventHandler TemperatureChanged;

        /// <summary>
        /// Handles the event when the humidity changed.
        /// </summary>
        private void Bricklet_HumidityCallback(BrickletHumidityV2 sender, int humidity)
        {
            HumidityChanged?.Invoke(humidity);
            // Fire device changed event
            FireDataGenerated(new HumidityV2SensorData { Temperature = Temperature, Humidity = humidity });
        }

        /// <summary>
        /// Handles the event when the temperature changed.
        /// </summary>
        private void Bricklet_TemperatureCallback(BrickletHumidityV2 sender, short temperature)
        {
            TemperatureChanged?.Invoke(temperature);
            // Fire device changed event
            FireDataGenerated(new HumidityV2SensorData { Temperature = temperature, Humidity = CurrentHumidity });
        }
        #endregion
    }
}
