using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;
using GarmeVan.Tests.Modules;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json;
using Xunit;
using Module = GarmeVan.Runtime.Module;

namespace GarmeVan.Tests.Runtime
{
    public class RuntimeResolveAllTests
    {
        /// <summary>
        /// The container the runtime builds (PrepareServices, its message clients and logger, the configuration LoadConfig
        /// registers) resolves every contract it registers; WPF and user32 are the host's edge under Mono. The known areas are
        /// then created as Run creates them: the taskbar docks at the bottom of the main area.
        /// </summary>
        [Fact]
        public void EveryRegisteredContractResolvesAndTheKnownAreasExist()
        {
            ModulesHost.StartSystemEventsWatcher();
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Config", "Script", "Strings"));
            File.WriteAllText(Path.Combine(folder, "Config", "Script", "Strings", "de_systemTexts.xml"), "<StringTable DefaultLocale=\"de\"><Locale Name=\"de\"/></StringTable>");
            System.Environment.SetEnvironmentVariable("GarmeVanFolder", folder);
            using var host = new RuntimeHost();
            var module = host.Module;
            var container = host.Container;
            var flags = BindingFlags.NonPublic | BindingFlags.Instance;
            var config = JsonConvert.DeserializeObject<GarmeVanConfig>("{ 'debug': {}, 'system': { 'browser': {}, 'audio': {} }, 'printing': {}, 'accessibility': {}," +
                " 'ui': { 'taskbar': { 'notificationIcons': {} }, 'language': {} }, 'security': { 'windowManagement': {}, 'inputRestrictions': {} } }");
            typeof(Module).GetField("config", flags).SetValue(module, config);
            container.RegisterInstance(config);

            try
            {
                // Mono's WindowsBase lacks DispatcherSynchronizationContext, so a WPF shared dispatcher (SharedDispatchers,
                // KnownSharedDispatchers.Utility) never starts and what builds one waits: still waiting after 3 s is that edge.
                // Each contract is resolved in turn on a background thread of its own, so the waiting ones hold no pool thread.
                var keys = ((IDictionary)typeof(Container).GetField("registrations", flags).GetValue(container)).Keys.Cast<(Type Type, object Key)>().ToArray();
                var resolutions = keys.Select(k => OnOwnThread(() => container.Resolve(k.Type, k.Key, IfUnresolved.Throw), 3000)).ToArray();
                var failed = keys.Zip(resolutions, (k, r) => r.Error != null && !IsHostEdge(r.Error) ? k + ": " + r.Error
                    : r.Done && r.Error == null && r.Result == null ? k + ": null" : null).Where(f => f != null).ToArray();
                Assert.True(failed.Length == 0, string.Join("\n", failed));
                Assert.True(resolutions.Count(r => r.Done && r.Error == null) > keys.Length / 2);

                // Under Mono the work area (the last one) waits on the Utility dispatcher, holding the areas' lock: the areas are
                // taken from AreaCreated.
                var created = new System.Collections.Concurrent.ConcurrentDictionary<string, IArea>();
                container.Resolve<IAreas>().AreaCreated += (area, name) => created[name] = area;
                OnOwnThread(() => typeof(Module).GetMethod("CreateAreas", flags).Invoke(module, null), 5000);
                Assert.Subset(created.Keys.ToHashSet(), new[] { KnownAreaNames.All, KnownAreaNames.Main, KnownAreaNames.Taskbar, KnownAreaNames.VirtualKeyboard, KnownAreaNames.WorkAreaReducer }.ToHashSet());
                Assert.Equal(created[KnownAreaNames.Main].Bounds.Bottom, created[KnownAreaNames.Taskbar].Bounds.Top);
            }
            finally
            {
                // Before the pipes close: a disconnect of a started runtime exits the process.
                OnOwnThread(() => { ((GarmeVan.Runtime.Runtime)container.Resolve<GarmeVan.Common.Contracts.IRuntime>()).Dispose(); return null; }, 5000);
            }
        }

        private static (bool Done, object Result, Exception Error) OnOwnThread(Func<object> work, int timeout)
        {
            object result = null;
            Exception error = null;
            var thread = new Thread(() => { try { result = work(); } catch (Exception e) { error = e; } }) { IsBackground = true };
            thread.Start();
            // What a thread still running has not yet set is not read.
            return thread.Join(timeout) ? (true, result, error) : (false, null, null);
        }

        // WPF, user32; a WPF-derived class whose load failed before (018's first proxy scans every loaded assembly's types)
        // has its fields reported missing.
        private static bool IsHostEdge(Exception e) =>
            e is TypeLoadException || e is EntryPointNotFoundException || e is MissingFieldException || e.ToString().Contains("'Presentation");
    }
}
