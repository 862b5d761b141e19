/*
 * Pairs a feature set kind with raw JSON that the matching configurable wrapper turns into its own
 * config type.
 */
using Newtonsoft.Json.Linq;
using GarmeVan.Plugin.CCTalk.FeatureSets;

namespace GarmeVan.Plugin.CCTalk
{
    public class FeatureSetConfiguration
    {
        public FeatureSet FeatureSet { get; set; }
        public JObject Config { get; set; }
    }
}
