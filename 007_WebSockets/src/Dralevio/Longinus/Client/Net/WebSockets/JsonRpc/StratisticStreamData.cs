/*
 * Pairs one statistic stream definition with its array of timestamped samples, so both travel as a
 * single JSON object.
 */
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    internal class StratisticStreamData
    {
        public StratisticStreamData()
        {
        }

        [JsonProperty( PropertyName = "streamDefinition" )]
        public StatisticStreamDefinition StreamDefinition { get; set; }

        [JsonProperty( PropertyName = "data" )]
        public StatisticSample[] Data { get; set; }
    }
}
