/*
 * Wraps a temperature bricklet as a sensor. OnStart hooks the temperature callback with a 100 ms
 * period, and OnStop unhooks it and sets the period to 0. Each reading raises TemperatureChanged
 * and emits a TemperatureSensorData containing just that value.
 */
using DryIoc;
using JsonRPC;
using Newtonsoft.Json;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class TemperatureSensorData
    {
        /// <summary>
        /// Declared as int although the bricklet delivers a short; the short widens without loss.
        /// </summary>
        public int Temperature;
    }

    [Device("Tinkerforge.Temperature")]
    public class Temperature : TinkerforgeSensor<TemperatureSensorData, BrickletTemperature>
    {
        public Temperature(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.TemperatureCallback += Bricklet_TemperatureCallback;
            bricklet.SetTemperatureCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.TemperatureCallback -= Bricklet_TemperatureCallback;
            bricklet.SetTemperatureCallbackPeriod(0);
            base.OnStop();
        }

        [RPC]
        public short TemperatureValue => bricklet.GetTemperature();

        [RPC]
        public event TemperatureChangedEventHandler TemperatureChanged;

        private void Bricklet_TemperatureCallback(BrickletTemperature sender, short temperature)
        {
            TemperatureChanged?.Invoke(temperature);
            FireDataGenerated(new TemperatureSensorData { Temperature = temperature });
        }
    }
}
