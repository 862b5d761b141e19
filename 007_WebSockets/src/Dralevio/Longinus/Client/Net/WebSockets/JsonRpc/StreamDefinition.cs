/*
 * Names a statistic stream and its value type. It has the same JSON shape as
 * StatisticStreamDefinition and is the element type of StatisticDataDefinitionResult.
 */
using Newtonsoft.Json;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject] 
    internal class StreamDefinition
    {
        public StreamDefinition()
        {
        }

        [JsonProperty( PropertyName = "name" )]
        public string Name { get; set; }

        [JsonProperty( PropertyName = "valueType" )]
        public e_StatisticsValueType ValueType { get; set; }
    }
}
