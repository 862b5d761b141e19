using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Devices.TF2000;
using System;

namespace GarmeVan.Modules.Devices
{
    [RPC("garmeVan.io.devices.device.larcoProximity", CacheType.NoCache)]
    [Device("LarcoProximity")]
    public class LarcoProximity : SensorBase<LarcoProximityConfig, ProximitySensorData>, IDisposable
    {
        private readonly object startStopLock = new object();
        private ProximitySensor sensor;

        public LarcoProximity(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            lock (startStopLock)
            {
                sensor = new ProximitySensor
                {
                    MinRangeInCentimeters = DeviceConfig.MinRangeInCentimeters,
                    MaxRangeInCentimeters = DeviceConfig.MaxRangeInCentimeters
                };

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

        private void Sensor_StateChanged(ProximitySensor sender, float currentRangeInCentimeters, bool isInRange)
        {
            var sensorData = new ProximitySensorData
            {
                IsInRange = isInRange,
                RangeInCentimeters = currentRangeInCentimeters
            };

            FireDataGenerated(sensorData);
        }
    }
}
