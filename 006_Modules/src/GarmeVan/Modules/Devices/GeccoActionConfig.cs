/*
 * One configured action: its name, plus every other JSON property kept in Others through extension
 * data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Devices
{
    public class GeccoActionConfig
    {
        public string Name { get; set; }

        [JsonExtensionData]
        public JObject Others { get; set; }
    }
}
