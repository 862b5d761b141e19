/*
 * Wraps an infrared temperature bricklet that reports an ambient and an object temperature.
 * OnStart hooks both callbacks at a 100 ms period, and OnStop unhooks them and sets both periods
 * to 0. Each callback raises its own change event and emits a TemperatureIRSensorData whose other
 * temperature is read from the bricklet at that moment. Emissivity is converted between the
 * bricklet's integer and a float using the factor 6553.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class TemperatureIRSensorData
    {
        public short AmbientTemperature;
        public short ObjectTemperature;
    }

    [Device("Tinkerforge.TemperatureIR")]
    public class TemperatureIR : TinkerforgeSensor<TemperatureIRSensorData, BrickletTemperatureIR>
    {
        public TemperatureIR(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.AmbientTemperatureCallback += Bricklet_AmbientTemperatureCallback;
            bricklet.ObjectTemperatureCallback += Bricklet_ObjectTemperatureCallback;
            bricklet.SetAmbientTemperatureCallbackPeriod(100);
            bricklet.SetObjectTemperatureCallbackPeriod(100);
        }

        protected override void OnStop()
        {
            bricklet.AmbientTemperatureCallback -= Bricklet_AmbientTemperatureCallback;
            bricklet.ObjectTemperatureCallback -= Bricklet_ObjectTemperatureCallback;
            bricklet.SetAmbientTemperatureCallbackPeriod(0);
            bricklet.SetObjectTemperatureCallbackPeriod(0);
            base.OnStop();
        }

        [RPC]
        public float Emissivity
        {
            // Divides by 6553 as a float, so a raw 6553 reads as 1.0 and a raw 3276 reads as about
            // 0.49992.
            get => bricklet.GetEmissivity() / 6553f;
            // The int cast truncates the product, so 0.95 is stored as 6225 (from 6225.35) and
            // reads back as about 0.94995, not exactly 0.95.
            set => bricklet.SetEmissivity((int)(value * 6553f));
        }

        [RPC]
        public short AmbientTemperature => bricklet.GetAmbientTemperature();

        [RPC]
        public short ObjectTemperature => bricklet.GetObjectTemperature();

        [RPC]
        public event TemperatureChangedEventHandler AmbientTemperatureChanged;

        public event TemperatureChangedEventHandler ObjectTemperatureChanged;

        private void Bricklet_ObjectTemperatureCallback(BrickletTemperatureIR sender, short temperature)
        {
            ObjectTemperatureChanged?.Invoke(temperature);
            // The ambient value is queried here, so each object callback costs one extra read. The
            // ambient callback below reads ObjectTemperature the same way.
            FireDataGenerated(new TemperatureIRSensorData { AmbientTemperature = AmbientTemperature, ObjectTemperature = temperature });
        }

        private void Bricklet_AmbientTemperatureCallback(BrickletTemperatureIR sender, short temperature)
        {
            AmbientTemperatureChanged?.Invoke(temperature);
            FireDataGenerated(new TemperatureIRSensorData { AmbientTemperature = temperature, ObjectTemperature = ObjectTemperature });
        }
    }
}
