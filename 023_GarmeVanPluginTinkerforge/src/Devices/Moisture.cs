/*
 * Exposes a moisture bricklet as a sensor. On start it enables a 100 ms moisture callback, and
 * each reading raises MoistureChanged and is also pushed to the sensor data stream. On stop the
 * callback is detached and its period set to 0. MoistureValue queries the bricklet on each read.
 */
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge.Devices
{
    public class MoistureSensorData
    {
        public int Moisture;
    }

    [Device("Tinkerforge.Moisture")]
    public class Moisture : TinkerforgeSensor<MoistureSensorData, BrickletMoisture>
    {
        public Moisture(
           DeviceRegistrationData deviceRegistrationData,
           IContainer container
           ) : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            base.OnStart();
            bricklet.MoistureCallback += Bricklet_MoistureCallback;
            // The period is set after the handler is attached, so the first periodic callback
            // already has a handler.
            bricklet.SetMoistureCallbackPeriod(100);
        }

        

        protected override void OnStop()
        {
            bricklet.MoistureCallback -= Bricklet_MoistureCallback;
            // A period of 0 stops the bricklet's periodic moisture callbacks.
            bricklet.SetMoistureCallbackPeriod(0);
            base.OnStop();
        }

        #region Properties
        [RPC]
        public int MoistureValue
        {
            get => bricklet.GetMoistureValue();
        }
        #endregion

        #region Events

        [RPC]
        public event MoistureChangedEventHandler? MoistureChanged;


        private void Bricklet_MoistureCallback(BrickletMoisture sender, int moisture)
        {
            MoistureChanged?.Invoke(moisture);
            // The same reading goes first to the event and then, as a new data object, to the data
            // stream.
            FireDataGenerated(new MoistureSensorData { Moisture = moisture });
        }

        #endregion
    }
}
