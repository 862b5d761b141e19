/*
 * Gecco device payloads: a delegate for method-call requests, passed together with their message
 * hub request, a response holding a JSON result and an error string, and named sensor events
 * carrying JSON payloads.
 */
using Newtonsoft.Json.Linq;
using GarmeVan.Modules.Contracts.MessageHubs;

namespace GarmeVan.Modules.Devices
{
    public delegate void GeccoMethodCallRequestEventHandler(Gecco device, GeccoMethodCallRequest request, IMessageHubRequest requestHandler);

    public class GeccoMethodCallResponse
    {
        public JToken Result;
        public string Error;
    }

    public class GeccoSensorData
    {
        public string EventName;
        public JToken Payload;
    }
}
