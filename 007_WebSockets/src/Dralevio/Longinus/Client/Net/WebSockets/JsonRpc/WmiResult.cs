/*
 * Pairs a job index with the instrumentation instances it produced, under the JSON names jobIdx
 * and instances.
 */
using System.Collections.Generic;
using Newtonsoft.Json;


namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal struct WmiResult
  {
    [JsonProperty(PropertyName = "jobIdx")]
    public string? JobIdx { get; set; }



    [JsonProperty(PropertyName ="instances")]
    public IEnumerable<GarmeVan.Remote.Client.Instrumentation.WmiInstanceData>? Instances { get; set; }
  }
}
