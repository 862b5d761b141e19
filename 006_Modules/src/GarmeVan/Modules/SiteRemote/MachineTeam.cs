/*
 * A JSON model whose "team" property deserializes into a TeamDetails value.
 */
using GarmeVan.SiteRemote;

namespace GarmeVan.Modules.SiteRemote
{
    internal class MachineTeam
    {
        [Newtonsoft.Json.JsonProperty("team")]
        public TeamDetails Team { get; set; }
    }
}
