/*
 * Operations on the content service: running state, named JSON configurations, content-update
 * results, client settings and version, change callbacks keyed by an optional id, and forced cache
 * clearing.
 */
using Newtonsoft.Json.Linq;
using System;

namespace GarmeVan.Content {
    public interface IGarmeVanContentService {
        bool IsRunning();
        void OnRunningChanged(Nullable<int> callbackId);

        bool UpdateConfiguration(string name, JObject configuration);
        ConfigurationResult[] NotifyContentUpdated(ConfigurationData[] configurations, bool logout);
        JObject GetConfigurationByName(string name);
        JObject GetClientSettings();
        JObject GetVersion();
        void OnClientSettingsChange(Nullable<int> callbackId);
        void ApplyForcedCacheClear();
    }
}
