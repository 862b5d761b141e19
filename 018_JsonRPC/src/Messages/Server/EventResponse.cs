/*
 * Server-bound reply to an event, tagged by its optional numeric event id.
 */
using Newtonsoft.Json;

namespace JsonRPC.Messages.Server {
    public class EventResponse : ServerMessage {
        [JsonProperty("eventId")]
        public int? EventId;
    }
}
