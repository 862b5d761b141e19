using System;
using System.Reflection;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.SiteRemote;
using GarmeVan.Tests.SiteRemote;
using Xunit;
using Module = GarmeVan.Runtime.Module;

namespace GarmeVan.Tests.Runtime
{
    public class LicenseWatcherTests
    {
        /// <summary>
        /// Behind the licence check: the watcher is built from the runtime's container as
        /// ConnectToServerAndStartLicenseWatcher builds it, but without areas (its watermark waits on WPF's utility dispatcher
        /// under Mono). Started, it grants nothing: its checks are the hidden bytecode, so the runtime's mode stays as it was.
        /// While the local API (029) answers that the device is not registered, the status it queries is NotRegistered.
        /// </summary>
        [Fact]
        public void StartedWatcherKeepsTheLicenceCheckAndAnUnregisteredDeviceIsNotRegistered()
        {
            using var api = new LocalApi((method, path) => (200, "{\"isRegistered\":false}"));
            using var host = new RuntimeHost();
            host.Container.RegisterInstance<IRemoteClientPortResolver>(api);
            var runtime = (GarmeVan.Runtime.Runtime)host.Container.Resolve<IRuntime>();
            try
            {
                var type = typeof(Module).Assembly.GetType("LicenseWatcher");
                var mode = runtime.CurrentEmergencyMode;
                using var watcher = (IDisposable)Activator.CreateInstance(type, runtime, null, host.Container.Resolve<ILogger>(),
                    host.Container.Resolve<ISiteRemote>(), host.Container);
                type.GetMethod("Start").Invoke(watcher, null);
                Assert.Equal(mode, runtime.CurrentEmergencyMode);
                var status = type.GetMethod("QueryLicenseStatus", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(watcher, null);
                Assert.Equal("NotRegistered", status.ToString());
            }
            finally
            {
                runtime.Dispose();
            }
        }
    }
}
