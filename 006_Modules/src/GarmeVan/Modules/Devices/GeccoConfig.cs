/*
 * Device settings: manufacturer, device and action list. Unknown JSON properties are collected
 * into Others through extension data instead of being dropped.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Devices
{
    public class GeccoConfig : SensorConfig
    {
        public string Manufacturer { get; set; }

        public string Device { get; set; }

        public GeccoActionConfig[] Actions { get; set; }

        [JsonExtensionData]
        public JObject Others { get; set; }
    }
}
