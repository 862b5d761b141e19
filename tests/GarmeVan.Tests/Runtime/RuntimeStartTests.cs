using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Common.Module;
using GarmeVan.Runtime;
using GarmeVan.Tests.Modules;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Xunit;
using Module = GarmeVan.Runtime.Module;

namespace GarmeVan.Tests.Runtime
{
    public class RuntimeStartTests
    {
        // The runtime logs its entry assembly's version (GetVersionString): see RuntimeHost.
        static RuntimeStartTests() => RuntimeHelpers.RunClassConstructor(typeof(RuntimeHost).TypeHandle);

        /// <summary>
        /// The start steps of Module.Run, in Run's order, against stand-ins of the service, the content service and
        /// the shell on their MessageServerNames pipes. Run itself is not called: SetupPonger waits without end for the
        /// shell's pinger (its pipe name is a hidden string), and ConnectToServerAndStartLicenseWatcher opens a WPF
        /// WaitDialog first (Mono has no PresentationFramework), so neither it nor the licence watcher behind it runs here.
        /// Checked: the service hears the start, the patcher is applied, ILockdown and ILocalization are served.
        /// </summary>
        [Fact]
        public void StartReportsToTheServiceAppliesThePatcherAndServesTheLockdown()
        {
            ModulesHost.StartSystemEventsWatcher(); // App_Startup's first step
            // The install folder's system texts, which the localization loads (not in the tree).
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "Config", "Script", "Strings"));
            File.WriteAllText(Path.Combine(folder, "Config", "Script", "Strings", "de_systemTexts.xml"), "<StringTable DefaultLocale=\"en\"><Locale Name=\"en\" /></StringTable>");
            System.Environment.SetEnvironmentVariable("GarmeVanFolder", folder);
            var serviceRuntime = HostFake<IGarmeVanServiceRuntime>.New(out var serviceRuntimeProxy);
            var users = HostFake<IGarmeVanServiceUsers>.New(out var usersProxy);
            HostFake<IGarmeVanServiceStartup>.New(out var startupProxy).Answers["get_CurrentStartupSettings"] = new StartupSettings();
            var fileSystem = HostFake<IFileSystem>.New(out var fileSystemProxy);
            fileSystem.Answers["ReadAllTextAsync"] = Task.FromResult("{ 'version': '1.0', 'debug': {}, 'system': { 'audio': {} }, 'security': { 'windowManagement': {}, 'inputRestrictions': {} }," +
                " 'ui': { 'taskbar': {}, 'language': { 'availableLanguages': ['en'], 'defaultLanguage': 'en' } } }");
            using var service = RuntimeHost.Serve(MessageServerNames.Service, serviceRuntimeProxy, usersProxy, startupProxy, fileSystemProxy);
            HostFake<IContentService>.New(out var contentProxy);
            HostFake<IGarmeVanWatcher>.New(out var watcherProxy);
            HostFake<IShell>.New(out var shellProxy);
            using var content = RuntimeHost.Serve(MessageServerNames.ContentService, contentProxy, watcherProxy);
            using var shell = RuntimeHost.Serve(MessageServerNames.Shell, shellProxy);

            var module = new Module();
            var container = (Container)typeof(Module).GetField("container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
            var server = (MessageServer)typeof(Module).GetField("messageServer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(module);
            try
            {
                foreach (var step in new[] { "PrepareServices", "SetupMessageClients", "SetupLogger", "ReportRuntimeIsRunning", "SetupLocalization", "ControlLockdown", "ControlAccess", "LogStartupInfo" })
                    Step(module, step);
                Assert.True((bool)Step(module, "LoadConfig"));
                Step(module, "SetupLockdown");

                for (int i = 0; i < 50 && serviceRuntime.Calls.Count < 2; i++)
                    Thread.Sleep(100); // ReportRuntimeIsRunning is sent without awaiting an answer
                Assert.Equal(new[] { "CheckGarmeVanHasCrashedAbnormally", "ReportRuntimeIsRunning" }, serviceRuntime.Calls.Select(call => call.Name).Take(2));
                var patcher = Assert.Single(users.Calls, call => call.Name == "ApplyOrRevokePatcher").Args;
                Assert.Equal(true, patcher[2]);
                Assert.Contains(fileSystem.Calls, call => call.Name == "ReadAllTextAsync" && (string)call.Args[0] == (string)patcher[0]);

                using var client = NetPipeClient.MessageClient(MessageServerNames.Runtime, "tests");
                Assert.True(client.Start(5000, true));
                var lockdown = client.GetProxy<ILockdown>();
                lockdown.AddLockdownReason("maintenance");
                Assert.True(lockdown.IsLockedDown);
                Assert.True(container.Resolve<ILockdown>().IsLockedDown);
                Assert.Equal("en", client.GetProxy<GarmeVan.Modules.Contracts.Localization.ILocalization>().CurrentLanguage);
            }
            finally
            {
                // The runtime leaves emergency mode GarmeVan (Environment.Exit) when its clients lose the stand-ins:
                // the container disposes it (and its handlers) first. Module.Dispose is not called (see RuntimeContainerTests).
                container.Dispose();
                server.Dispose();
            }
        }

        private static object Step(Module module, string name)
        {
            var method = typeof(Module).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            try
            {
                return method.Invoke(module, method.GetParameters().Select(p => p.ParameterType == typeof(bool) ? (object)true : null).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw new Exception(name + " failed", e.InnerException);
            }
        }
    }
}
