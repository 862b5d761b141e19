/*
 * One statistic value with its timestamp. Value is an untyped object, so Json.NET writes whatever
 * runtime type it holds and reads it back as a JSON primitive or token.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    internal class StatisticSample
    {
        public StatisticSample()
        {
        }

        [JsonProperty( PropertyName = "timeStamp" )]
        [JsonConverter( typeof( IsoDateTimeConverter ) )]
        public DateTimeOffset TimeStamp { get; set; }

        [JsonProperty( PropertyName = "value" )]
        public object Value { get; set; }
    }
}
