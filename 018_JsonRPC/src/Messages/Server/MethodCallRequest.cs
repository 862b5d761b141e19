/*
 * Server-bound call of a named method with JSON arguments and an id; null members are left out of
 * the written JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC.Messages.Server {
    public class MethodCallRequest : ServerMessage {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public string Id;

        [JsonProperty("method", NullValueHandling = NullValueHandling.Ignore)]
        public string Method;

        [JsonProperty("params", NullValueHandling = NullValueHandling.Ignore)]
        public JToken[] Params;
    }
}
