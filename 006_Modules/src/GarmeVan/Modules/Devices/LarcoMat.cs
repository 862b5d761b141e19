using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Devices.TF2000;
using System;

namespace GarmeVan.Modules.Devices
{
    [RPC("garmeVan.io.devices.device.larcoMat", CacheType.NoCache)]
    [Device("LarcoMat")]
    public class LarcoMat : SensorBase<LarcoMatConfig, LarcoMatSensorData>, IDisposable
    {
        private readonly object startStopLock = new object();
        private MatSensor sensor;

        public LarcoMat(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            lock (startStopLock)
            {
                sensor = new MatSensor();
                sensor.StateChangedEventHandler += Sensor_StateChanged;
                sensor.WatchForChanges(TimeSpan.FromMilliseconds(DeviceConfig.CheckDelayInMilliseconds));
            }
        }

        protected override void OnStop()
        {
            lock (startStopLock)
            {
                sensor.Dispose();
                sensor = null;
            }
        }

        private void Sensor_StateChanged(MatSensor sender, bool isPressed)
        {
            FireDataGenerated(new LarcoMatSensorData { IsPressed = isPressed });
        }
    }
}
