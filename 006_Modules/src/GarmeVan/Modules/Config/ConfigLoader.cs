/*
 * Builds the application configuration object from three sources: a JSON file read through the
 * service file system, a client settings file, and an optional named configuration from the
 * content service. LoadRawConfig reads and caches the file JSON for each file/client-path pair.
 * LoadConfig deep-clones that JSON and merges the content-service rows into it by dotted path.
 * CreateLocalGarmeVanConfig then deserializes the result, applies version upgrades, keeps a
 * trimmed JSON copy and collects deserialization errors and debug-only default warnings. The
 * shared serializer is locked while its Error event carries a per-call handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using JsonRPC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.FileSystem;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Config
{
    public static class ConfigLoader
    {
        /// <summary>
        /// Shared by all calls. Its Error event is only subscribed to under a lock on this instance
        /// in CreateLocalGarmeVanConfig, so concurrent loads do not collect each other's errors.
        /// </summary>
        private static readonly JsonSerializer JsonSettings = JsonSerializerHelper.CreateNew(null);

        /// <summary>
        /// Keyed by the file path and the client config path joined with '+'. Once an entry exists,
        /// the files are not read again for that pair, so callers clone the stored object before
        /// changing it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, JObject> CachedRawConfigData = new ConcurrentDictionary<string, JObject>();

        /// <summary>
        /// Throws InvalidOperationException unless both clients are started. It then resolves
        /// file-system and content-service proxies and continues in the interface overload.
        /// </summary>
        public static GarmeVanConfigWithMetaData LoadConfig(string filePath, string clientConfigPath, MessageClient serviceMessageClient, MessageClient contentServiceMessageClient)
        {
            if (!serviceMessageClient.IsStarted)
            {
                throw new InvalidOperationException("Der Service-Client wurde nicht gestartet.");
            }
            if (!contentServiceMessageClient.IsStarted)
            {
                throw new InvalidOperationException("Der Content-Client wurde nicht gestartet.");
            }

            var fileSystem = serviceMessageClient.GetProxy<IFileSystem>();
            var contentService = contentServiceMessageClient.GetProxy<IContentService>();

            return LoadConfig(filePath, clientConfigPath, fileSystem, contentService);
        }

        public static GarmeVanConfigWithMetaData LoadConfig(string filePath, string clientConfigPath, IFileSystem garmeVanFileSystem, IContentService contentService)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("Der Pfad zur Konfiguration darf nicht leer sein.");
            }

            // Cloned so that the merges below and the later deserialization never alter the cached
            // raw JSON shared with other calls.
            var data = (JObject)LoadRawConfig(filePath, clientConfigPath, garmeVanFileSystem).DeepClone();

            var configuration = contentService.GetConfigurationByName("GarmeVanConfig.config");
            if (configuration != null)
            {
                // When the content service has this configuration, the file's own setting section
                // is dropped and each row is written into the root object by its dot-separated
                // path.
                data.Remove("setting");
                var settings = configuration.GetRows<SettingRow>(JsonSettings);
                foreach (var setting in settings)
                {
                    // For example, a row with Path "debug.showDebugWindow" becomes ["debug",
                    // "showDebugWindow"] and sets data["debug"]["showDebugWindow"] to the row's
                    // value.
                    var path = setting.Path.Split('.');
                    MergeSetting(data, path, setting.Value);
                }
            }

            // Without a content-service configuration the version is Guid.Empty. The file name
            // drops directory and extension, so "main.json" gives "main".
            var versionInformation = new ConfigurationDescription
            {
                Version = configuration?.Version ?? Guid.Empty,
                FileName = Path.GetFileNameWithoutExtension(filePath)
            };

            return CreateLocalGarmeVanConfig(data, versionInformation);
        }

        /// <summary>
        /// Handles one path segment per call and creates an empty JObject for a missing segment. If
        /// an existing intermediate token is not an object, such as a number, the rest of the path
        /// is ignored and the setting is dropped. A single remaining segment replaces whatever
        /// value the target holds there.
        /// </summary>
        private static void MergeSetting(JToken target, string[] path, JToken value)
        {
            if (path.Length == 1)
            {
                target[path[0]] = value;
            }
            if (path.Length > 1)
            {
                if (target[path[0]] == null)
                {
                    target[path[0]] = new JObject();
                }
                if (target[path[0]].Type == JTokenType.Object)
                {
                    MergeSetting(target[path[0]], path.Skip(1).ToArray(), value);
                }
            }
        }

        private static JObject LoadRawConfig(string filePath, string clientConfigPath, IFileSystem garmeVanFileSystem)
        {
            if (CachedRawConfigData.TryGetValue(filePath + "+" + clientConfigPath, out var jsonData))
            {
                return jsonData;
            }

            // Reads synchronously by blocking on the async file-system calls. Invalid JSON throws
            // from JObject.Parse, and then nothing is cached.
            jsonData = JObject.Parse(garmeVanFileSystem.ReadAllTextAsync(filePath).GetAwaiter().GetResult());
            var remoteConfig = garmeVanFileSystem.Exists(clientConfigPath) ? garmeVanFileSystem.ReadAllTextAsync(clientConfigPath).GetAwaiter().GetResult() : null;
            // When the client config file does not exist, a default ClientSettings instance is
            // serialized instead, so clientSettings is always present in the raw JSON.
            var localConfig = remoteConfig == null ? JObject.FromObject(new ClientSettings(), JsonSerializerHelper.DefaultSerializer) : JObject.Parse(remoteConfig);
            jsonData["clientSettings"] = localConfig;

            // If two threads parse concurrently, TryAdd keeps the first stored object and the
            // other thread still returns its own freshly parsed copy.
            CachedRawConfigData.TryAdd(filePath + "+" + clientConfigPath, jsonData);

            return jsonData;
        }

        private static GarmeVanConfigWithMetaData CreateLocalGarmeVanConfig(JObject rawConfig, ConfigurationDescription description)
        {
            var errors = new List<string>();
            var warnings = new List<string>();
            // Marking each error handled lets Json.NET skip the failing member and continue, so
            // every member error is collected rather than the first one ending deserialization.
            EventHandler<Newtonsoft.Json.Serialization.ErrorEventArgs> onError = (o, e) =>
            {
                errors.Add(e.ErrorContext.Error.Message);
                e.ErrorContext.Handled = true;
            };

            GarmeVanConfigWithMetaData config;
            lock (JsonSettings)
            {
                JsonSettings.Error += onError;
                try
                {
                    config = rawConfig.ToObject<GarmeVanConfigWithMetaData>(JsonSettings);
                    InternalUpgradeConfig(config);
                    // Json is taken after the upgrade but before the debug default check below, so
                    // values forced by that check do not show up in Json.
                    config.Json = JObject.FromObject(config, JsonSettings);
                }
                finally
                {
                    JsonSettings.Error -= onError;
                }
            }
            // The four named sections are removed after serialization, so Json keeps only the
            // remaining sections.
            config.Json.Remove("system");
            config.Json.Remove("ui");
            config.Json.Remove("setting");
            config.Json.Remove("contentPlayer");
            config.ConfigurationDescription = description;
            config.LoadErrors = errors.ToArray();
            LogWarningForMissingPropertiesThatShouldBeSet(config, warnings);
            config.LoadWarnings = warnings.ToArray();

            return config;
        }

        /// <summary>
        /// Conditional("DEBUG") removes calls to this method from builds without the DEBUG symbol.
        /// In those builds LoadWarnings stays empty and no defaults are forced.
        /// </summary>
        [Conditional("DEBUG")]
        private static void LogWarningForMissingPropertiesThatShouldBeSet(GarmeVanConfigWithMetaData config, List<string> warnings)
        {
            WarnIfNotSet(() => config.Debug.InspectRuntimeScript, true);
            WarnIfNotSet(() => config.Debug.DisableRuntimeScriptPing, true);
            WarnIfNotSet(() => config.Debug.ShowDebugWindow, true);
            WarnIfNotSet(() => config.Ui.Taskbar.ForceWindowVisibilityWhenHidden, false);
            WarnIfNotSet(() => config.Ui.Language.AutomaticallySwitchKeyboardLayoutToCurrentLanguage, false);
            WarnIfNotSet(() => config.System.Audio.Enabled, false);
            WarnIfNotSet(() => config.Security.WindowManagement.Enabled, false);
            WarnIfNotSet(() => config.Security.InputRestrictions.RestrictToMainArea, false);
            WarnIfNotSet(() => config.Security.WindowManagement.RestrictToMainArea, false);

            // Compares the property's current value with expected. On a mismatch it overwrites the
            // property with expected on the owning object, which for config.Debug.ShowDebugWindow
            // is config.Debug, and records a warning. The loop adds each member name whose owner
            // is itself a member access and stops at the captured variable. So the reversed path
            // is "Debug.ShowDebugWindow", and the warning ends with ":True". Only property members
            // work here, because of the PropertyInfo cast.
            void WarnIfNotSet<TProperty>(Expression<Func<TProperty>> property, TProperty expected)
            {
                if (Equals(property.Compile()(), expected))
                {
                    return;
                }
                var prop = (PropertyInfo)((MemberExpression)property.Body).Member;
                var tmpObj = Expression.Lambda(((MemberExpression)property.Body).Expression).Compile().DynamicInvoke();
                prop.SetValue(tmpObj, expected, null);
                var e = (MemberExpression)property.Body;
                var ops = new List<string>();
                while (e != null)
                {
                    if (e.Expression is MemberExpression nextOp)
                    {
                        ops.Add(e.Member.Name);
                        e = nextOp;
                    }
                    else
                    {
                        e = null;
                    }
                }
                ops.Reverse();
                var path = string.Join(".", ops);
                warnings.Add(string.Format("Konfiguration stimmt nicht mit default überein -> {0}:{1}", path, expected));
            }
        }

        // Add upgrade logic for setting missing values from old versions (by version property).
        private static void InternalUpgradeConfig(GarmeVanConfigWithMetaData config)
        {
            // A missing or unparsable Version string, including a single number such as "1" which
            // Version.TryParse rejects, is treated as 0.6 and written back as "0.6".
            Version version;
            if (!Version.TryParse(config.Version, out version))
            {
                version = new Version(0, 6);
                config.Version = version.ToString();
            }

            if (version.Major < 0)
            {
                config.ContentPlayer.ZoomFactor = config.System.Browser.DefaultZoomFactor ?? 1;
            }
        }

        /// <summary>
        /// Holds one content-service row: a dot-separated path into the config JSON and the raw
        /// JSON value to place there.
        /// </summary>
        private class SettingRow
        {
            public readonly string Path;
            public readonly JToken Value;

            public SettingRow(string path, JToken value)
            {
                Path = path;
                Value = value;
            }
        }
    }
}
