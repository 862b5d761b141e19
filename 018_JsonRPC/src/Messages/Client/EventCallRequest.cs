using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC.Messages.Client {
    public class EventCallRequest : ClientMessage {
        /// <summary>
        /// The handler id followed by the array of event arguments.
        /// </summary>
        public JToken[] Params;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public int? EventId;
    }
}
