using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.ActivityTracker;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Maintenance;
using GarmeVan.Modules.Contracts.Network;
using GarmeVan.Modules.Contracts.Registry;
using GarmeVan.Modules.Contracts.Wifi;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.Modules.CoreModules
{
    /// <summary>The service's log pipe (004) as the runtime's logger reaches it: what arrives is kept.</summary>
    public sealed class ServiceLogStandIn : LoggerBase, IGarmeVanServiceLogger
    {
        public readonly BlockingCollection<LogEntry> Entries = new BlockingCollection<LogEntry>();
        public LogLevel MinLogLevelForGarmeVanLog { get; set; }
        public void DeleteArchivedFilesOlderThan(int deleteLogFilesOlderThanDays) { }
        public override void WriteLog(LogEntry logEntry) => Entries.Add(logEntry);
    }

    public class HostJobsTests
    {
        [Fact] // the runtime's logger hands its entries to the service's logger over the pipe and keeps them for the debug window
        public void LoggerWritesToTheServicePipe()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            var service = new ServiceLogStandIn();
            using var server = NetPipeServer.MessageServer(name);
            server.Handler.RegisterInstance(service);
            server.Start();
            using var client = NetPipeClient.MessageClient(name, "runtime");
            Assert.True(client.Start(5000, true));
            using var logger = new GarmeVan.Modules.Logger.Logger(client) { CacheLogMessages = true };
            logger.Info("runtime started", "Runtime", LogType.Runtime);
            Assert.True(service.Entries.TryTake(out var entry, 5000));
            Assert.Equal("runtime started", entry.Text);
            Assert.Equal(LogLevel.Info, entry.Level);
            Assert.Single(logger.CachedLogEntries);
        }

        [Fact] // a key from a full path is created, written and read back (Mono's registry)
        public void RegistryKeyFromPathReadsAndWrites()
        {
            using var host = new ModulesHost();
            var registry = host.Module<IRegistry, GarmeVan.Modules.Registry.Registry>();
            var name = "GarmeVanTests" + Guid.NewGuid().ToString("N");
            var path = @"HKEY_CURRENT_USER\Software\" + name;
            Assert.False(registry.FromPath(path).Exists);
            var key = registry.FromPath(@"HKEY_CURRENT_USER\Software").CreateSubKey(name);
            key.SetStringValue("Mode", "kiosk");
            Assert.Same(key, registry.FromPath(path.ToUpperInvariant()));
            Assert.Equal("kiosk", registry.FromPath(path).GetStringValue("Mode", null));
            key.Delete();
        }

        [Fact] // the activity timeout makes the user idle and tells the content service (034)
        public void ActivityTrackerTurnsIdleAndTellsContentService()
        {
            using var host = new ModulesHost();
            var contentService = HostFake<IContentService>.New(out var content);
            HostFake<IDevices>.New(out var devices);
            host.Container.RegisterInstance(content);
            host.Container.RegisterInstance(devices);
            var tracker = host.Module<IActivityTracker, GarmeVan.Modules.ActivityTracker.ActivityTracker>();
            var idle = new ManualResetEventSlim();
            tracker.UserIdle += seconds => idle.Set();
            tracker.SetUserActive();
            Assert.True(tracker.IsUserActive);
            tracker.ActivityTimeoutInSeconds = 1;
            Assert.True(idle.Wait(5000));
            Assert.True(tracker.IsUserIdle);
            var told = contentService.Calls.Where(c => c.Name == "SetIsUserActive").Select(c => (bool)c.Args[0]).ToArray();
            Assert.Equal(new[] { true, false }, told);
        }

        [Fact] // the request reaches the server with its method and body; the response gives status and text (Mono lacks WebResponse.IsMutuallyAuthenticated, which 048's NetworkResponse reads: there the run stops)
        public async Task NetworkRequestFetchesText()
        {
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            var received = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var request = context.Request.HttpMethod + " " + new StreamReader(context.Request.InputStream).ReadToEnd();
                var body = System.Text.Encoding.UTF8.GetBytes("ok");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                return request;
            });
            using var host = new GarmeVan.Tests.Runtime.RuntimeHost();
            var requests = host.Container.Resolve<INetworkRequests>();
            var fetch = requests.FetchText(prefix + "page", new NetworkFetchOptions { Method = "POST", TextContent = "x", ContentType = "text/plain" });
            Assert.Equal("POST x", await received);
            if (Type.GetType("Mono.Runtime") != null)
            {
                await Assert.ThrowsAsync<NotImplementedException>(() => fetch);
                return;
            }
            var response = await fetch;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("ok", response.TextContent);
        }

        [Fact] // reboot and shutdown are handed to the runtime's exit with their own type and reason
        public void MaintenanceExitsThroughTheRuntime()
        {
            using var host = new ModulesHost();
            var runtimeFake = HostFake<IRuntime>.New(out var runtime);
            host.Container.RegisterInstance(runtime);
            var maintenance = host.Module<IMaintenance, GarmeVan.Modules.Maintenance.Maintenance>();
            maintenance.ShutdownMachine();
            maintenance.RebootMachine();
            var exits = runtimeFake.Calls.Where(c => c.Name == "Exit").Select(c => (ExitSettings)c.Args[0]).ToArray();
            Assert.Equal(new[] { "Shutdown", "Reboot" }, exits.Select(e => e.Type.ToString()));
            Assert.Equal(new[] { "Maintenance Shutdown", "Maintenance Reboot" }, exits.Select(e => e.Reason));
        }

        [Fact] // the WLAN API is the host's: where it is missing, the module lists no access points
        public void WifiWithoutWlanServiceListsNothing()
        {
            using var host = new ModulesHost();
            var wifi = host.Module<IWifi, GarmeVan.Modules.Wifi.Wifi>();
            Assert.Empty(wifi.AccessPoints);
            Assert.Empty(wifi.ConnectedAccessPoints);
        }
    }
}
