/*
 * Names a statistic stream and the type of its values, serialized as "name" and "valueType".
 */
using Newtonsoft.Json;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject] 
    internal class StatisticStreamDefinition
    {
        public StatisticStreamDefinition()
        {
        }

        [JsonProperty( PropertyName = "name" )]
        public string Name { get; set; }

        [JsonProperty( PropertyName = "valueType" )]
        public e_StatisticsValueType ValueType { get; set; }
    }
}
