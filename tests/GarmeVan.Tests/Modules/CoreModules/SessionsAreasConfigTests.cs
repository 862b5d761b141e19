using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Adblock.Rules;
using GarmeVan.Common.Contracts;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Contracts.AdBlock;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.MessageHubs;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.Modules.CoreModules
{
    public class SessionsAreasConfigTests
    {
        [Fact] // ending a session cleans up by priority, highest first, then the session ends
        public async Task SessionEndsAfterCleanupByPriority()
        {
            using var host = new ModulesHost();
            host.Module<IResources, GarmeVan.Modules.Resources.Resources>();
            var sessions = host.Module<ISessions, GarmeVan.Modules.Sessions.Sessions>();
            Assert.Equal("DefaultSession", sessions.Default.Name);
            var session = sessions.CreateSession("visitor");
            session.Begin();
            var order = new List<string>();
            foreach (var (name, priority) in new[] { ("low", 1), ("high", 2) })
                session.CreateCleanupHandler(name, priority).NeedsCleanup += h => { lock (order) order.Add(h.Name); h.Finish(); };
            var ended = new TaskCompletionSource<bool>();
            session.SessionEnd += () => ended.TrySetResult(true);
            session.End();
            Assert.Same(ended.Task, await Task.WhenAny(ended.Task, Task.Delay(5000)));
            Assert.Equal(new[] { "high", "low" }, order);
            Assert.False(session.IsActive);
        }

        [Fact] // a process's resource and what hangs on it are removed when the process exits; ids are unique
        public void ProcessResourceEndsWithItsProcess()
        {
            using var host = new ModulesHost();
            var resources = host.Module<IResources, GarmeVan.Modules.Resources.Resources>();
            using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sleep", "1") { UseShellExecute = false });
            var owner = resources.CreateProcessResource(process.Id);
            var child = resources.CreateResource("download", null);
            Assert.Throws<InvalidOperationException>(() => resources.CreateResource("download", null));
            owner.AddResourceToRemove(child);
            var removed = new System.Threading.CountdownEvent(2);
            owner.Removed += r => removed.Signal();
            child.Removed += r => removed.Signal();
            Assert.True(removed.Wait(10000));
            Assert.Null(resources.GetResource("download"));
        }

        [Fact] // a docked child takes its size from its parent's bounds; aliases find it; disposal deletes each area once
        public void AreasDockChildrenAndDeleteOnce()
        {
            using var host = new ModulesHost();
            ModulesHost.StartSystemEventsWatcher();
            var areas = host.Module<IAreas, GarmeVan.Modules.Areas.Areas>();
            var main = areas.CreateAreaWithConfig(new AreaConfig { Name = KnownAreaNames.Main, RawArea = new RawArea(0, 0, 1000, 800, UnitMode.Pixel, MonitorReference.None) });
            var side = areas.CreateAreaWithConfig(new AreaConfig { Name = "Side", ParentName = KnownAreaNames.Main, DockType = AreaDockType.Left, Size = new Unit1D(100, UnitMode.Pixel), Aliases = new[] { "Menu" } });
            Assert.Equal(new GarmeVan.Configuration.Rectangle(0, 0, 100, 800), side.Bounds);
            Assert.Same(side, areas.Get("Menu"));
            Assert.Same(main, areas.Main);
            Assert.Throws<InvalidOperationException>(() => areas.CreateArea(KnownAreaNames.Main));
            var deleted = new List<string>();
            areas.AreaDeleted += (a, name) => deleted.Add(name);
            ((IDisposable)areas).Dispose();
            Assert.Equal(new[] { KnownAreaNames.Main, "Side" }, deleted.OrderBy(n => n));
        }

        [Fact] // a hub request is answered by its subscriber, or times out
        public async Task MessageHubRequestIsAnswered()
        {
            using var host = new ModulesHost();
            host.Module<IResources, GarmeVan.Modules.Resources.Resources>();
            var hubs = host.Module<IMessageHubs, GarmeVan.Modules.MessageHubs.MessageHubs>();
            var hub = hubs.Get("orders", true);
            await Assert.ThrowsAsync<InvalidOperationException>(() => hub.Request(1, 1000));
            hub.Received += (h, message, request) => { if (message.Value<int>() > 0) request.Reply(message.Value<int>() * 2); };
            Assert.Equal(42, (await hub.Request(21, 5000)).Value<int>());
            await Assert.ThrowsAnyAsync<Exception>(() => hub.Request(0, 100));
        }

        [Fact] // macros expand; the system texts load, the language is chosen by 039's setter and falls back to the default locale
        public void LocalizationFollowsCurrentLanguage()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Config", "Script", "Strings"));
            File.WriteAllText(Path.Combine(folder, "Config", "Script", "Strings", "de_systemTexts.xml"),
                "<StringTable DefaultLocale=\"de\"><Locale Name=\"de\"><String Id=\"Hello\">Hallo</String><String Id=\"Only\">Nur deutsch</String></Locale>" +
                "<Locale Name=\"en\"><String Id=\"Hello\">Hello @{Computer}</String></Locale></StringTable>");
            System.Environment.SetEnvironmentVariable("GarmeVanFolder", folder);
            using var host = new ModulesHost();
            var environment = host.Container.Resolve<IEnvironment>();
            environment.RegisterVariableHandler(new GarmeVan.Modules.Environment.DictionaryVariableHandler(new Dictionary<string, Func<string, JToken>> { { "Computer", _ => "kiosk" } }));
            Assert.Equal(Directory.GetCurrentDirectory() + @"\x", environment.Expand("@{ApplicationDirectory}x"));
            Assert.Throws<ArgumentException>(() => environment.Expand("@{NoSuchVariable}"));

            var localization = host.Module<ILocalization, GarmeVan.Modules.Localization.Localization>();
            string changed = null;
            localization.LanguageChanged += language => changed = language;
            localization.AvailableLanguages = new[] { "de", "en" };
            localization.CurrentLanguage = "en-US";
            Assert.Equal("en", changed);
            Assert.Equal("Hello kiosk", localization.GetString("Hello", null));
            Assert.Equal("Nur deutsch", localization.GetString("Only", null));
            Assert.Equal("Hello kiosk", environment.Expand("@{String:Hello}"));
        }

        [Fact] // the file read through the service's file system, the client settings added, content rows merged
        public void ConfigurationLoadsWithContentSettings()
        {
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
            File.WriteAllText(file, "{ 'version': '1.0', 'debug': { 'inspectRuntimeScript': true, 'disableRuntimeScriptPing': true, 'showDebugWindow': true }," +
                " 'ui': { 'taskbar': {}, 'language': { 'availableLanguages': ['de'] } }, 'system': { 'audio': {} }," +
                " 'security': { 'windowManagement': {}, 'inputRestrictions': {} } }");
            File.WriteAllText(file + ".client", "{ 'defaultPrinter': 'Front desk' }");
            using var host = new ModulesHost();
            var contentService = HostFake<IContentService>.New(out var content);
            var config = ConfigLoader.LoadConfig(file, file + ".client", new GarmeVan.Common.FileSystem.FileSystem(host.Server.Handler), content);
            Assert.Empty(config.LoadErrors);
            Assert.Equal(new[] { "de" }, config.Ui.Language.AvailableLanguages);
            Assert.Equal("Front desk", config.ClientSettings.DefaultPrinter);
            Assert.Equal(Path.GetFileNameWithoutExtension(file), config.ConfigurationDescription.FileName);
            Assert.Contains(contentService.Calls, c => c.Name == "GetConfigurationByName" && (string)c.Args[0] == "GarmeVanConfig.config");
        }

        [Fact] // a rule set's blocking and hiding rules answer requests
        public async Task AdBlockFindsRules()
        {
            using var host = new ModulesHost();
            var adBlock = host.Module<IAdBlock, GarmeVan.Modules.AdBlock.AdBlock>();
            await adBlock.LoadRuleSetAsync(new AdBlockRuleSetConfig { Name = "local", Rules = new[] { "|https://ads.example^", "news.example##.banner" } });
            var page = new Uri("https://news.example/");
            Assert.True(adBlock.FindBlockRule(new BlockRuleRequest(page, new Uri("https://ads.example/a.js"), ResourceType.Script, true)).Block);
            Assert.Null(adBlock.FindBlockRule(new BlockRuleRequest(page, new Uri("https://cdn.example/a.js"), ResourceType.Script, true)));
            Assert.NotEmpty(adBlock.FindContentFilterRules(new ContentFilterRuleRequest(page)));
            Assert.Single(adBlock.RuleSets);
        }

        [Fact] // a rule set whose download failed is fetched again by the next load
        public async Task AdBlockRetriesFailedDownload()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            Task server = Task.Run(async () =>
            {
                for (int served = 0; served < 2; served++)
                {
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream);
                        while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                        string body = served == 0 ? "" : "|https://ads.example^\n";
                        var answer = System.Text.Encoding.ASCII.GetBytes((served == 0 ? "HTTP/1.1 503 Service Unavailable" : "HTTP/1.1 200 OK") +
                            "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body);
                        await stream.WriteAsync(answer, 0, answer.Length);
                    }
                }
            });
            try
            {
                using var host = new ModulesHost();
                var adBlock = host.Module<IAdBlock, GarmeVan.Modules.AdBlock.AdBlock>();
                // the stand-in hidden strings give every rule set the same cache file: start without it
                var cache = (string)typeof(GarmeVan.Modules.AdBlock.AdBlock).GetField("cacheDirectory", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(adBlock);
                foreach (var file in Directory.GetFiles(cache)) File.Delete(file);
                var ruleSet = new AdBlockRuleSetConfig { Name = "remote", DownloadUrl = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port + "/" + Guid.NewGuid().ToString("N") + ".txt" };
                await Assert.ThrowsAnyAsync<Exception>(() => adBlock.LoadRuleSetAsync(ruleSet));
                await adBlock.LoadRuleSetAsync(ruleSet);
                var page = new Uri("https://news.example/");
                Assert.True(adBlock.FindBlockRule(new BlockRuleRequest(page, new Uri("https://ads.example/a.js"), ResourceType.Script, true)).Block);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact] // a plug-in found under Plugins\<type>\plugin.json is created by the container, initialised and published
        public void PluginLoadsFromItsManifest()
        {
            var type = "TestPlugin" + Guid.NewGuid().ToString("N");
            var folder = Path.Combine(Directory.GetCurrentDirectory(), "Plugins", type);
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "plugin.json"), new JObject { ["assemblyPath"] = typeof(CountingPlugin).Assembly.Location }.ToString());
            using var host = new ModulesHost();
            var plugins = host.Module<IPlugins, GarmeVan.Modules.Plugins.Plugins>();
            IPlugin loaded = null;
            plugins.PluginLoaded += p => loaded = p;
            var plugin = plugins.LoadPlugin(new PluginConfig { Name = "counter", Type = type });
            Assert.Same(plugin, loaded);
            Assert.Equal("counter", plugin.PluginConfiguration.Name);
            Assert.Same(plugin, plugins.FindByName("counter"));
            Assert.Throws<ArgumentException>(() => plugins.LoadPlugin(new PluginConfig { Name = "x", Type = "Unknown" }));
            plugins.UnloadPlugin(plugin);
            Assert.Empty(plugins.All);
        }
    }

    /// <summary>The plug-in the plug-in loading test loads from this assembly, as the runtime loads 010, 021 or 023.</summary>
    public sealed class CountingPlugin : IPlugin
    {
        public CountingPlugin(GarmeVan.Modules.Contracts.Logger.ILogger logger) { }
        public PluginManifest Manifest { get; private set; }
        public PluginConfig PluginConfiguration { get; private set; }
        public void Initialize(PluginConfig configuration, PluginManifest manifest) { PluginConfiguration = configuration; Manifest = manifest; }
        public void Dispose() { }
    }
}
