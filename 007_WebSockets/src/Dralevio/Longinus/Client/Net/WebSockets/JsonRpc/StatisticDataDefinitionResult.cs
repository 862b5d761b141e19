/*
 * Carries a collection of StreamDefinition entries as a client command result, serialized under
 * the JSON name "definitions".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    internal class StatisticDataDefinitionResult : ClientCommandResult
    {
        public StatisticDataDefinitionResult()
        {
        }

        [JsonProperty( PropertyName = "definitions" )]
        public IEnumerable<StreamDefinition> Definitions { get; set; }
    }
}
