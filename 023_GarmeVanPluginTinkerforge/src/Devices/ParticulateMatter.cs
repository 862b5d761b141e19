/*
 * Exposes a particulate matter bricklet as a sensor. OnStart hooks the concentration and count
 * callbacks and configures both with period 100; OnStop unhooks them and sets period 0. The
 * Concentration and Count properties each make one bricklet query and wrap the outputs in value
 * objects. Each callback builds its own value object and raises the matching change event with it.
 * It then emits a ParticulateMatterSensorData whose other half comes from a live property read.
 */
using System.ComponentModel;
using DryIoc;
using IContainer = DryIoc.IContainer;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    [Device("Tinkerforge.ParticulateMatter")]
    public class ParticulateMatter : TinkerforgeSensor<ParticulateMatterSensorData, BrickletParticulateMatter>
    {
        public ParticulateMatter(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.PMConcentrationCallback += Bricklet_PMConcentrationCallback;
            bricklet.PMCountCallback += Bricklet_PMCountCallback;
            // The second argument stays true in both OnStart and OnStop; only the period changes,
            // 100 here and 0 on stop.
            bricklet.SetPMConcentrationCallbackConfiguration(100, true);
            bricklet.SetPMCountCallbackConfiguration(100, true);
        }

        protected override void OnStop()
        {
            bricklet.PMConcentrationCallback -= Bricklet_PMConcentrationCallback;
            bricklet.PMCountCallback -= Bricklet_PMCountCallback;
            bricklet.SetPMConcentrationCallbackConfiguration(0, true);
            bricklet.SetPMCountCallbackConfiguration(0, true);
            base.OnStop();
        }

        [RPC]
        public ParticulateMatterConcentration Concentration
        {
            get
            {
                // The three out values go to the constructor in the order pm10, pm25, pm100,
                // exactly as the bricklet returns them.
                bricklet.GetPMConcentration(out int pm10, out int pm25, out int pm100);
                return new ParticulateMatterConcentration(pm10, pm25, pm100);
            }
        }

        [RPC]
        public ParticulateMatterCount Count
        {
            get
            {
                // The six bucket counts, from greater03um to greater100um, are passed to
                // ParticulateMatterCount in the same order.
                bricklet.GetPMCount(out var greater03um, out var greater05um, out var greater10um, out var greater25um, out var greater50um, out var greater100um);
                return new ParticulateMatterCount(greater03um, greater05um, greater10um, greater25um, greater50um, greater100um);
            }
        }

        [RPC]
        public event ParticulateMatterCountChangedEventHandler CountChanged;

        [RPC]
        public event ParticulateMatterConcentrationChangedEventHandler ConcentrationChanged;

        private void Bricklet_PMCountCallback(BrickletParticulateMatter sender, int greater03um, int greater05um, int greater10um, int greater25um, int greater50um, int greater100um)
        {
            var count = new ParticulateMatterCount(greater03um, greater05um, greater10um, greater25um, greater50um, greater100um);
            CountChanged?.Invoke(count);
            // Concentration is a property that queries the bricklet, so every count callback also
            // triggers a concentration read. The concentration callback below does the same with
            // Count.
            FireDataGenerated(new ParticulateMatterSensorData { Count = count, Concentration = Concentration });
        }

        private void Bricklet_PMConcentrationCallback(BrickletParticulateMatter sender, int pm10, int pm25, int pm100)
        {
            var concentration = new ParticulateMatterConcentration(pm10, pm25, pm100);
            ConcentrationChanged?.Invoke(concentration);
            FireDataGenerated(new ParticulateMatterSensorData { Count = Count, Concentration = concentration });
        }
    }
}
