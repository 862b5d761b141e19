/*
 * Exposes a remote device over RPC that takes method-call requests from a message hub and reports
 * events as sensor data. OnStart creates a hub named after the device. Each received message is
 * deserialized into a GeccoMethodCallRequest and passed to the MethodCallRequest subscriber,
 * together with the hub request to reply on. With no subscriber, the sender gets an error reply
 * instead. ReportEventFired turns an event name and an optional payload into data for listeners.
 * OnStop runs the base stop, then disposes the hub under the same lock used to create it.
 */
using DryIoc;
using JsonRPC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.MessageHubs;
using GarmeVan.Modules.MessageHubs;
using System;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Devices
{
    [RPC("garmeVan.io.devices.device.gecco")]
    [Device("Gecco")]
    public class Gecco : RemoteSensorAsyncBase<GeccoConfig, GeccoSensorData>, IDisposable
    {
        private readonly IMessageHubs messageHubs;
        private IMessageHub messageHub;
        private readonly object syncRoot = new object();

        public Gecco(DeviceRegistrationData deviceRegistrationData, IContainer container, IMessageHubs messageHubs)
            : base(deviceRegistrationData, container)
        {
            this.messageHubs = messageHubs;
        }

        /// <summary>
        /// Starts as an empty array, not null.
        /// </summary>
        [RPC]
        public string[] FunctionNames { get; set; } = Array.Empty<string>();

        [RPC]
        public string[] EventNames { get; set; } = Array.Empty<string>();

        protected override async Task OnStop()
        {
            await base.OnStop().ConfigureAwait(false);
            lock (syncRoot)
            {
                messageHub?.Dispose();
                messageHub = null;
            }
        }

        protected override Task OnStart()
        {
            lock (syncRoot)
            {
                // For a device named "scanner", the hub is "devices.scanner.gestures".
                messageHub = messageHubs.Create($"devices.{Name}.gestures");
                messageHub.Received += (hub, message, hubRequest) =>
                    {
                        GeccoMethodCallRequest request = message.ToObject<GeccoMethodCallRequest>(JsonSerializerHelper.DefaultSerializer);
                        // Without a subscriber, the sender still gets a reply instead of waiting
                        // for one that never comes.
                        if (MethodCallRequest == null)
                        {
                            var response = new GeccoMethodCallResponse
                            {
                                Error = "Not supported"
                            };
                            hubRequest.Reply(response);
                            return;
                        }
                        MethodCallRequest?.Invoke(this, request, hubRequest);
                    };
            }
            return base.OnStart();
        }

        [RPC]
        public event GeccoMethodCallRequestEventHandler MethodCallRequest;

        /// <summary>
        /// Raises one data event per call; the payload may be left null.
        /// </summary>
        [RPC]
        public void ReportEventFired(string eventName, JToken payload = null)
        {
            var data = new GeccoSensorData
            {
                EventName = eventName,
                Payload = payload,
            };
            FireDataGenerated(data);
        }
    }
}
