/*
 * Wraps a PTC temperature bricklet as a sensor device. OnStart hooks the bricklet's resistance and
 * temperature callbacks and sets both to fire every 100 ms. OnStop unhooks them and sets both
 * periods back to 0, which switches the periodic callbacks off. Each callback raises its own
 * change event, then emits a PTCSensorData record whose other field is read from the bricklet at
 * that moment.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class PTCSensorData
    {
        /// <summary>
        /// Holds the bricklet's integer readings as they are passed in; no unit conversion happens
        /// here.
        /// </summary>
        public int Resistance;
        public int Temperature;
    }

    [Device("Tinkerforge.PTC")]
    public class PTC : TinkerforgeSensor<PTCSensorData, BrickletPTC>
    {
        public PTC(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            // The base start runs before any bricklet hook is added. OnStop reverses this order,
            // removing its hooks before calling base.OnStop.
            base.OnStart();
            bricklet.ResistanceCallback += Bricklet_ResistanceCallback;
            bricklet.TemperatureCallback += Bricklet_TemperatureCallback;
            bricklet.SetResistanceCallbackPeriod(100);
            bricklet.SetTemperatureCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.ResistanceCallback -= Bricklet_ResistanceCallback;
            bricklet.TemperatureCallback -= Bricklet_TemperatureCallback;
            bricklet.SetResistanceCallbackPeriod(0);
            bricklet.SetTemperatureCallbackPeriod(0);
            base.OnStop();
        }

        [RPC]
        public int Resistance => bricklet.GetResistance();

        [RPC]
        public int Temperature => bricklet.GetTemperature();

        [RPC]
        public event TemperatureChangedEventHandler TemperatureChanged;

        [RPC]
        public event ResistanceChangedEventHandler ResistanceChanged;

        private void Bricklet_TemperatureCallback(BrickletPTC sender, int temperature)
        {
            TemperatureChanged?.Invoke(temperature);
            // Resistance is a synchronous getter, so each temperature callback costs one extra
            // query to the bricklet and pairs a pushed value with a polled one.
            FireDataGenerated(new PTCSensorData { Temperature = temperature, Resistance = Resistance });
        }

        private void Bricklet_ResistanceCallback(BrickletPTC sender, int resistance)
        {
            ResistanceChanged?.Invoke(resistance);
            FireDataGenerated(new PTCSensorData { Temperature = Temperature, Resistance = resistance });
        }
    }
}
