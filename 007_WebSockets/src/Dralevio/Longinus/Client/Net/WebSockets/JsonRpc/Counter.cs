/*
 * Describes a performance counter series for JSON-RPC. CounterData pairs a definition (category,
 * counter and instance name) with a sequence of time-stamped float samples. Timestamps are written
 * and read as ISO 8601 text. Data is typed as IEnumerable, so a lazy sequence assigned to it is
 * enumerated only at serialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class CounterData
  {
    public CounterData() { }

    [JsonProperty( PropertyName = "counterDefinition" )]
    public CounterDefinition CounterDefinition { get; set; }

    [JsonProperty( PropertyName = "data" )]
    public IEnumerable< CounterValue > Data { get; set; }
  }

  [JsonObject]
  internal class CounterDefinition
  {
    public CounterDefinition() { }

    [JsonProperty( PropertyName = "categoryName" )]
    public string CategoryName { get; set; }

    [JsonProperty( PropertyName = "counterName" )]
    public string CounterName { get; set; }

    [JsonProperty( PropertyName = "instanceName" )]
    public string InstanceName { get; set; }
  }

  [JsonObject]
  internal class CounterValue
  {
    public CounterValue() { }

    [JsonProperty( PropertyName = "timeStamp" ), JsonConverter( typeof( Newtonsoft.Json.Converters.IsoDateTimeConverter ) )]
    public DateTimeOffset TimeStamp { get; set; }

    [JsonProperty( PropertyName = "value" )]
    public float Value { get; set; }
  }
}
