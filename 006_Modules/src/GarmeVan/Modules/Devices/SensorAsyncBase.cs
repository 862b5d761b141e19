/*
 * Serves as the base for asynchronous sensors. Subclasses call FireDataGenerated with each
 * reading, which stores it as LastData and then raises RawDataGenerated followed by DataGenerated.
 * Resetting stored device data also clears LastData to its default.
 */
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Modules.Devices
{
    public abstract class SensorAsyncBase<TDeviceConfig, TSensorData> : DeviceAsyncBase<TDeviceConfig>, ISensor<TSensorData>
        where TDeviceConfig : ISensorConfig, new()
    {
        private TSensorData _lastData;

        protected SensorAsyncBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container) { }

        /// <summary>
        /// The cast holds because the class constraint requires TDeviceConfig to implement
        /// ISensorConfig.
        /// </summary>
        public ISensorConfig SensorConfig => (ISensorConfig) DeviceConfig;

        public TSensorData LastData
        {
            get { return _lastData; }
            private set { _lastData = value; }
        }

        public event DataGeneratedEventHandler<TSensorData> DataGenerated;

        public event DataGeneratedEventHandler<object> RawDataGenerated;

        protected void FireDataGenerated(TSensorData sensorData)
        {
            // LastData is set before the events fire, so handlers that read it see the new
            // reading.
            LastData = sensorData;
            RawDataGenerated?.Invoke(this, sensorData);
            DataGenerated?.Invoke(this, sensorData);
        }
        
        public override void TriggerResetStoredDeviceData()
        {
            base.TriggerResetStoredDeviceData();
            this.LastData = default(TSensorData);
        }
    }
}
