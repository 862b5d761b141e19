/*
 * One log entry sent to the server: time as ISO 8601 text, facility, level, text, a short type
 * code and name-value parameters. As a struct, a default instance has null strings and a null
 * parameter collection.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Dralevio.Common;
using Dralevio.Common.LogMessages;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal struct LogMessage
  {
    [JsonProperty( PropertyName = "time" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset Time { get; set; }

    [JsonProperty( PropertyName = "facility" )]
    public string Facility { get; set; }

    [JsonProperty( PropertyName = "level" )]
    public e_LogLevel Level { get; set; }

    [JsonProperty( PropertyName = "text" )]
    public string Text { get; set; }

    [JsonProperty( PropertyName = "type" )]
    public short Type { get; set; }

    [JsonProperty( PropertyName = "parameters" )]
    public ICollection<KeyValuePair<string, string>> Parameters { get; set; }
  }
}
