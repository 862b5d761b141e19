/*
 * Applies the same remote start and stop handshake to sensors, deriving from SensorAsyncBase so
 * remote sensors keep its data events. OnStart awaits the started event, which ReportDeviceStarted
 * or ReportDeviceError sets over RPC. OnStop awaits the stopped event, which ReportDeviceStopped
 * sets. Each hook resets its event after waking, so every start or stop waits for a fresh report.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Common;

namespace GarmeVan.Modules.Devices
{
    public abstract class RemoteSensorAsyncBase<TDeviceConfig, TSensorData> : SensorAsyncBase<TDeviceConfig, TSensorData> where TDeviceConfig : ISensorConfig, new()
    {
        private readonly ManualResetEvent _deviceStoppedEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent _deviceStartedEvent = new ManualResetEvent(false);
        private string _errorMessage;

        protected RemoteSensorAsyncBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container) { }


        protected override async Task OnStart()
        {
            await _deviceStartedEvent.ToTask().ConfigureAwait(false);
            _deviceStartedEvent.Reset();
            // Copying the field and then nulling it means a reported error is thrown once. The
            // next start succeeds unless a new error is reported.
            var errorMessage = _errorMessage;
            _errorMessage = null;
            if (errorMessage != null) throw new Exception(errorMessage);
        }

        protected override async Task OnStop()
        {
            await _deviceStoppedEvent.ToTask().ConfigureAwait(false);
            _deviceStoppedEvent.Reset();
        }
        public override void Dispose()
        {
            base.Dispose();
            _deviceStartedEvent.Dispose();
            _deviceStoppedEvent.Dispose();
        }
        [RPC(CacheType = CacheType.None)]
        public void ReportDeviceStarted()
        {
            _deviceStartedEvent.Set();
        }
        [RPC(CacheType = CacheType.None)]
        public void ReportDeviceError(string message)
        {
            _errorMessage = message;
            _deviceStartedEvent.Set();
        }
        [RPC(CacheType = CacheType.None)]
        public void ReportDeviceStopped()
        {
            _deviceStoppedEvent.Set();
        }
    }
}
