/*
 * Records one session event as a time with offset, written as an ISO 8601 string, plus free-text
 * source and type strings. Being a struct, it is copied by value.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    internal struct SessionEvent
    {
        [JsonProperty( PropertyName = "time" )]
        [JsonConverter( typeof( IsoDateTimeConverter ) )]
        public DateTimeOffset Time { get; set; }

        [JsonProperty( PropertyName = "source" )]
        public string Source { get; set; }

        [JsonProperty( PropertyName = "type" )]
        public string Type { get; set; }
    }
}
