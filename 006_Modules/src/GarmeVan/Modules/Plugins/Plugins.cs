/*
 * Finds plugin manifests under the working directory's Plugins folder at construction, then loads
 * plugin assemblies on demand, creates each plugin through the DryIoc container and registers it
 * with the JSON-RPC message handler. A configuration is matched to a manifest by type name,
 * ignoring case. Loaded plugins live in one list guarded by a single lock, and the lookup members
 * return copies or results taken under that lock. Unloading or disposing disposes each plugin and
 * unregisters it from the message handler, and PluginLoaded fires once a plugin is initialized,
 * registered and stored.
 */
using DryIoc;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Plugins;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JsonRPC;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Plugins
{
    public class Plugins : IPlugins, IDisposable
    {
        private readonly Container _container;
        private readonly ILogger _logger;
        /// <summary>
        /// Filled only during the constructor's scan; later reads in TryFindManifest happen without
        /// the lock.
        /// </summary>
        private readonly List<PluginManifest> _manifests = new List<PluginManifest>();
        private readonly List<IPlugin> _plugins = new List<IPlugin>();
        private readonly object _pluginsLock = new object();
        private readonly IMessageHandler _serviceMessageHandler;

        public event PluginLoadedEventHandler PluginLoaded;

        public Plugins(ILogger logger, IMessageHandler messageHandler, Container container)
        {
            _serviceMessageHandler = messageHandler;
            _logger = logger;
            _container = container;

            // The scan runs during construction, so a missing Plugins folder or an unparsable
            // manifest makes the constructor throw.
            InitialPluginScan();
        }
        
        /// <summary>
        /// Iterates a snapshot from All; the lock is re-entrant, so taking it again inside All does
        /// not block. Disposed plugins stay in the list.
        /// </summary>
        public void Dispose()
        {
            lock (_pluginsLock)
            {
                foreach (var plugin in All)
                {
                    plugin.Dispose();
                    _serviceMessageHandler.UnregisterInstance(plugin);
                }
            }
        }

        public IPlugin[] All
        {
            get
            {
                lock (_pluginsLock)
                {
                    return _plugins.ToArray();
                }
            }
        }

        public PluginManifest[] Manifests
        {
            get
            {
                lock (_pluginsLock)
                {
                    return _manifests.ToArray();
                }
            }
        }

        public void UnloadPlugin(IPlugin plugin)
        {
            lock (_pluginsLock)
            {
                // Remove returns false for a plugin that was never loaded or is already unloaded,
                // so such a plugin is not disposed a second time.
                if (!_plugins.Remove(plugin))
                {
                    return;
                }

                plugin.Dispose();
                _serviceMessageHandler.UnregisterInstance(plugin);
            }
        }

        public IPlugin LoadPlugin(PluginConfig configuration)
        {
            // Both checks throw ArgumentNullException for an empty string as well as for null.
            if (string.IsNullOrEmpty(configuration.Name))
            {
                throw new ArgumentNullException("configuration.Name");
            }

            if (string.IsNullOrEmpty(configuration.Type))
            {
                throw new ArgumentNullException("configuration.Type");
            }

            var manifest = TryFindManifest(configuration);

            if (manifest == null)
            {
                throw new ArgumentException("Failed to find a manifest for the '" + configuration.Type + "' plugin", "configuration.Type");
            }

            return LoadPluginInstance(configuration, manifest);
        }

        public IPlugin FindByName(string name)
        {
            lock (_pluginsLock)
            {
                // Name comparison is exact and case-sensitive; the first match wins and null is
                // returned when none exists.
                return _plugins.FirstOrDefault(a => a.PluginConfiguration.Name == name);
            }
        }

        public IPlugin[] FindByType(string type)
        {
            lock (_pluginsLock)
            {
                // Unlike the manifest lookup, this compares case-sensitively: a plugin loaded with
                // type "foo" through a manifest of type "Foo" is not returned by
                // FindByType("Foo").
                return _plugins.Where(a => a.PluginConfiguration.Type == type).ToArray();
            }
        }

        private void InitialPluginScan()
        {
            // In each plugin folder a plugin.json at the top level takes precedence over one under
            // npm.
            foreach (string pluginDir in Directory.GetDirectories(Path.Combine(Directory.GetCurrentDirectory(), "Plugins")))
            {
                var manifestPath = Path.Combine(pluginDir, "plugin.json");
                if (File.Exists(manifestPath))
                {
                    ParsePluginManifest(manifestPath);
                    continue;
                }

                manifestPath = Path.Combine(pluginDir, "npm", "plugin.json");
                if (File.Exists(manifestPath))
                {
                    ParsePluginManifest(manifestPath);
                }
            }
        }

        private void ParsePluginManifest(string fileName)
        {
            var manifest = JToken.Parse(File.ReadAllText(fileName)).ToObject<PluginManifest>();

            manifest.Directory = Path.GetDirectoryName(fileName);

            // Without an explicit type, the last segment of the manifest folder is used, e.g.
            // Plugins\Foo\npm\plugin.json gets type "npm" and a folder named "Foo.Bar" gets "Foo".
            manifest.Type = manifest.Type ?? Path.GetFileNameWithoutExtension(manifest.Directory);
            // Relative paths are resolved against the manifest's folder; blank values become null.
            manifest.AssemblyPath = string.IsNullOrWhiteSpace(manifest.AssemblyPath) ? null : Path.GetFullPath(Path.Combine(manifest.Directory, manifest.AssemblyPath));
            manifest.JavaScriptModulePath = string.IsNullOrWhiteSpace(manifest.JavaScriptModulePath) ? null : Path.GetFullPath(Path.Combine(manifest.Directory, manifest.JavaScriptModulePath));
            manifest.InitializationScriptPath = string.IsNullOrWhiteSpace(manifest.InitializationScriptPath) ? null : Path.GetFullPath(Path.Combine(manifest.Directory, manifest.InitializationScriptPath));

            _manifests.Add(manifest);
        }

        private PluginManifest TryFindManifest(PluginConfig configuration)
        {
            // If several manifests share a type, the first one found by the scan is used.
            return _manifests.FirstOrDefault(a => a.Type.Equals(configuration.Type, StringComparison.InvariantCultureIgnoreCase));
        }

        private IPlugin LoadPluginInstance(PluginConfig configuration, PluginManifest manifest)
        {
            // File.Exists returns false for a null path, so a manifest without an assembly path
            // fails here.
            if (!File.Exists(manifest.AssemblyPath))
            {
                throw new InvalidOperationException("Could not find plugin assembly at path '" + manifest.AssemblyPath + @"'");
            }

            // Resolve assemblies for the to-be-loaded plugin assembly from its directory
            ResolveEventHandler resolveAssembly = (a, e) =>
            {
                // Dependencies are looked up by simple name plus ".dll" next to the plugin
                // assembly; returning null lets other resolvers try.
                var path = Path.Combine(Path.GetDirectoryName(manifest.AssemblyPath), new AssemblyName(e.Name).Name + ".dll");
                return !File.Exists(path) ? null : Assembly.LoadFrom(path);
            };
            // The handler is attached to the process-wide resolve event before loading, because
            // GetTypes and the container may pull in the plugin's dependencies.
            AppDomain.CurrentDomain.AssemblyResolve += resolveAssembly;

            // Resolve contract from plugin assembly
            var contract = Assembly.LoadFile(manifest.AssemblyPath)
                .GetTypes()
                .FirstOrDefault(x => !x.IsAbstract && x.GetInterfaces().Contains(typeof(IPlugin)));

            // When several concrete IPlugin types exist, the first one in GetTypes order is
            // chosen.
            if (contract == null)
            {
                throw new InvalidOperationException("Plugin assembly at '" + manifest.AssemblyPath + "' did not contain a valid IPlugin");
            }

            // Resolve an instance for the given plugin contract 
            var plugin = (IPlugin)_container.New(contract);
            // Initialization comes before registration and storage, so RPC calls and lookups only
            // ever see an initialized plugin.
            plugin.Initialize(configuration, manifest);

            _serviceMessageHandler.RegisterInstance(plugin);

            lock (_pluginsLock)
            {
                _plugins.Add(plugin);
            }

            // Raised outside the lock, so handlers can call back into All or the Find methods.
            PluginLoaded?.Invoke(plugin);

            _logger.Info($"Plugin '{configuration.Name}' of type '{configuration.Type}' successfully loaded.", type: LogType.Service);

            AppDomain.CurrentDomain.AssemblyResolve -= resolveAssembly;


            return plugin;
        }
    }
}
