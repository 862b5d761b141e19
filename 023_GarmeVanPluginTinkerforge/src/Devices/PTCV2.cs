/*
 * Provides the same sensor as PTC for the V2 bricklet and emits the same PTCSensorData records.
 * Only the callback setup differs: it uses the V2 configuration calls instead of plain periods.
 * Each callback raises its change event, then fires a record that pairs the pushed value with a
 * fresh read of the other value.
 */
using GarmeVan.Modules.Contracts.Devices;
using DryIoc;
using JsonRPC;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{

    [Device("Tinkerforge.PTCV2")]
    public class PTCV2 : TinkerforgeSensor<PTCSensorData, BrickletPTCV2>
    {
        public PTCV2(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.ResistanceCallback += Bricklet_ResistanceCallback;
            bricklet.TemperatureCallback += Bricklet_TemperatureCallback;
            // Period 100 starts the callback. OnStop passes the same remaining arguments with
            // period 0, so only the period changes between start and stop.
            bricklet.SetResistanceCallbackConfiguration(100, true, 'x', 0, 0);
            bricklet.SetTemperatureCallbackConfiguration(100, true, 'x', 0, 0);
        }

        protected override void OnStop()
        {
            bricklet.ResistanceCallback -= Bricklet_ResistanceCallback;
            bricklet.TemperatureCallback -= Bricklet_TemperatureCallback;
            // Handlers are removed before the period is zeroed, so anything the bricklet still
            // delivers after this no longer reaches this class.
            bricklet.SetResistanceCallbackConfiguration(0, true, 'x', 0, 0);
            bricklet.SetTemperatureCallbackConfiguration(0, true, 'x', 0, 0);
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

        private void Bricklet_TemperatureCallback(BrickletPTCV2 sender, int temperature)
        {
            TemperatureChanged?.Invoke(temperature);
            // If the Resistance getter throws here, the exception leaves the callback after
            // TemperatureChanged has already run but before the record is fired.
            FireDataGenerated(new PTCSensorData { Temperature = temperature, Resistance = Resistance });
        }

        private void Bricklet_ResistanceCallback(BrickletPTCV2 sender, int resistance)
        {
            ResistanceChanged?.Invoke(resistance);
            FireDataGenerated(new PTCSensorData { Temperature = Temperature, Resistance = resistance });
        }
    }
}
