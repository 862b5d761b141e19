using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Runtime;
using GarmeVan.Tests.Modules;
using GarmeVan.Tests.Modules.CoreModules;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Xunit;
using Module = GarmeVan.Runtime.Module;

namespace GarmeVan.Tests.Runtime
{
    /// <summary>
    /// The pipes the runtime dials (service 004, content service 034, shell 008) with stand-ins behind the contracts it
    /// calls, and a <see cref="Module"/> prepared as <c>Run</c> begins: services, message clients, logger.
    /// </summary>
    internal sealed class RuntimeHost : IDisposable
    {
        public readonly Module Module = new Module();
        public readonly Container Container;
        public readonly HostFake<IGarmeVanServiceRuntime> ServiceRuntime = HostFake<IGarmeVanServiceRuntime>.New(out var serviceRuntime);
        public readonly HostFake<IShell> Shell = HostFake<IShell>.New(out var shell);
        private readonly MessageServer[] servers;

        // The runtime takes its entry assembly (version, Electron folder); GarmeVan.exe's WPF App cannot load under Mono, so
        // the test domain is entered through the service's Main, as ServiceFixture does.
        static RuntimeHost() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(GarmeVan.Tests.Service.ServiceFixture).TypeHandle);

        public RuntimeHost(object[] service = null, object[] contentService = null)
        {
            HostFake<IGarmeVanWatcher>.New(out var watcher);
            HostFake<IGarmeVanServiceKeyboardDriver>.New(out var keyboardDriver);
            servers = new[]
            {
                Serve(MessageServerNames.Service, new object[] { (IGarmeVanServiceRuntime)(object)ServiceRuntime, new ServiceLogStandIn(), keyboardDriver }.Concat(service ?? new object[0]).ToArray()),
                Serve(MessageServerNames.ContentService, new object[] { watcher }.Concat(contentService ?? new object[0]).ToArray()),
                Serve(MessageServerNames.Shell, (IShell)(object)Shell),
            };
            Module.PrepareServices();
            foreach (var step in new[] { "SetupMessageClients", "SetupLogger" })
                typeof(Module).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Module, null);
            Container = (Container)typeof(Module).GetField("container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Module);
        }

        internal static MessageServer Serve(string name, params object[] instances)
        {
            var server = NetPipeServer.MessageServer(name);
            foreach (var instance in instances)
                server.Handler.RegisterInstance(instance);
            server.Start();
            return server;
        }

        // Module.Dispose is not called (it exits the process when the service is absent); the runtime's own server is closed.
        public void Dispose()
        {
            Container.Resolve<MessageServer>().Dispose();
            foreach (var server in servers)
                server.Dispose();
        }
    }

    public class RuntimeTests
    {
        /// <summary>The runtime the container serves reports itself running; Exit() without settings tells the shell the settings it fills in and ends the system session.</summary>
        [Fact]
        public void ExitTellsTheShellTheFilledInSettings()
        {
            using var host = new RuntimeHost();
            var runtime = (GarmeVan.Runtime.Runtime)host.Container.Resolve<IRuntime>();
            try
            {
                Assert.Contains(host.ServiceRuntime.Calls, c => c.Name == nameof(IGarmeVanServiceRuntime.ReportRuntimeIsRunning));
                ((IRuntime)runtime).Exit();
                var told = (ExitSettings)host.Shell.Calls.Single(c => c.Name == nameof(IShell.ReportRuntimeWillExit)).Args[0];
                Assert.Equal((ExitType.AbandonSession, ExitTarget.GarmeVanAndGarmeVanServiceRuntime, true), (told.Type, told.Target, told.RemoveAutoStart));
                var system = host.Container.Resolve<ISessions>().System;
                Assert.True(SpinWait.SpinUntil(() => !system.IsActive, 5000));
            }
            finally
            {
                // Before the pipes close: a disconnect of a started runtime means emergency mode GarmeVan, which exits the process.
                runtime.Dispose();
            }
        }
    }
}
