using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.JobSystem;
using GarmeVan.Remote.Client;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using Xunit;

namespace Remote.Tests.RemoteClient
{
    /// <summary>
    /// The remote client's host as Program.CreateHostBuilder builds it, with its Startup and 027's controllers, over a
    /// Machine started from a loader configuration (configuration manager, WebSocket client, local API services). Kestrel
    /// listens on a free loopback port: the program's own Kestrel options write HKLM (the host's edge on Linux) and are
    /// taken out; the Windows components (044) are replaced by the few services the client asks for.
    /// </summary>
    public sealed class RemoteClientHost : IDisposable
    {
        private const string LoaderConfig = @"<Loader.config xmlns='http://schemas.dralevio.com/Pcf/LoaderConfig/2006'><Components>
  <Component Id='ConfigurationManager' Type='Dralevio.Common.k_ConfigurationManagerComponent, Dralevio.Common'><Arguments><Configurations><Configuration Name='Default'><Readers><Reader Parameters='$(ProductMainConfigFilePath)' Required='false' /></Readers><Writer Parameters='$(ProductMainConfigFilePath)' /></Configuration></Configurations></Arguments></Component>
  <Component Id='Client' Type='Dralevio.Longinus.Client.Net.WebSockets.WsClientComponent, Dralevio.Longinus.Client.Net.WebSockets.Client' />
  <Component Id='RemoteMonitoring' Type='Dralevio.Longinus.Client.Monitoring.RemoteMonitoringComponent, GarmeVan.Remote.Client' />
  <Set Id='Machine'><Component Id='ConfigurationManager' /><Component Id='Client' /><Component Id='RemoteMonitoring' /></Set>
  <Activate Set='Machine' /></Components></Loader.config>";

        public readonly string Directory = Path.Combine(Path.GetTempPath(), "RemoteClientTests." + Guid.NewGuid().ToString("N"));
        public readonly Machine Machine;
        public readonly IHost Host;
        public readonly HttpClient Http;

        public RemoteClientHost()
        {
            System.IO.Directory.CreateDirectory(Directory);
            var table = new k_GlobalServiceTable();
            table.Register<IProductEnvironmentDescription>(new ProductEnvironmentDescription(WindowsOperatingSystem.GetForCurrentSystem(), "DRALEVIO", "RemoteClient", new Version(1, 0),
                Directory, Directory, Path.Combine(Directory, "RemoteClient.config"), Path.Combine(Directory, "RemoteClient.local.config"), Directory, Directory));
            table.Register<GarmeVan.Remote.Client.ILocalSettings>(new NoSettings());
            table.Register<IScreenshotManager>(new NoScreenshots());
            Machine = new Machine(new LoggerFactory(), table, Directory, () => false);
            var config = new XmlDocument();
            config.LoadXml(LoaderConfig);
            Machine.Start(config, env => { });

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Host = Program.CreateHostBuilder(new[] { "--loglevel", "Warning" }).ConfigureServices(services =>
            {
                foreach (var d in services.Where(d => d.ServiceType == typeof(IHostedService) && d.ImplementationFactory != null
                                                      || d.ImplementationInstance is ConfigureNamedOptions<KestrelServerOptions> c && c.Action?.Method.DeclaringType?.DeclaringType == typeof(Program)).ToList())
                {
                    services.Remove(d);
                }
                services.AddSingleton<IServiceLocator>(Machine);
                services.Configure<KestrelServerOptions>(o => o.Listen(IPAddress.Loopback, port));
            }).Build();
            Host.Start();
            Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/SrcService/") };
        }

        public HttpResponseMessage Send(HttpMethod method, string path, string json = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null)
            {
                request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            }
            return Http.Send(request);
        }

        public JsonNode Json(HttpResponseMessage response)
        {
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
        }

        public void Dispose()
        {
            Host.StopAsync().Wait();
            Host.Dispose();
            Machine.StopAsync(false).Wait();
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }

        private sealed class NoSettings : GarmeVan.Remote.Client.ILocalSettings
        {
            public string ReadString(string path, string name) => null;
            public void WriteBinary(string path, string name, byte[] value) { }
            public byte[] ReadBinary(string path, string name) => null;
            public void WriteDword(string path, string name, uint value) { }
        }

        private sealed class NoScreenshots : IScreenshotManager
        {
            public void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx, ScreenshotProperties prop1, ScreenshotProperties prop2,
                out string screenshotFileName1, out string screenshotFileName2, out int displayResolutionX, out int displayResolutionY) => throw new MonitorNotFoundException("none");
            public void SnapScreenshot(IEnvironmentDescription env, e_ScreenshotType type, e_ScreenshotQuality quality, int displayIdx, ScreenshotProperties prop,
                out string screenshotFileName, out int displayResolutionX, out int displayResolutionY) => throw new MonitorNotFoundException("none");
        }
    }

    public class RemoteClientApiTests : IClassFixture<RemoteClientHost>
    {
        private readonly RemoteClientHost host;

        public RemoteClientApiTests(RemoteClientHost host) => this.host = host;

        [Fact]
        public void KioskJobs_AreListedByPrefix_MarkedAsReceived_AndAnswered()
        {
            var pool = host.Machine.FindThrow<IJobPool>();
            pool.AddJobInfo(new k_JobInfo { Job = new k_Job { Id = "j1", Method = "KIOSK_Restart", Params = new() { ["delay"] = "5" } } }, TimeSpan.FromMinutes(5));

            var jobs = host.Json(host.Send(HttpMethod.Get, "Jobs/KIOSK_"))["jobs"]!.AsArray();
            Assert.Equal("j1", (string)jobs.Single()!["id"]!);
            Assert.Equal("5", (string)jobs.Single()!["parameters"]!["delay"]!);

            host.Json(host.Send(HttpMethod.Post, "Jobs/MarkAsReceived", "{\"ids\":[\"j1\"]}"));
            Assert.Empty(host.Json(host.Send(HttpMethod.Get, "Jobs/KIOSK_"))["jobs"]!.AsArray());

            host.Json(host.Send(HttpMethod.Post, "Jobs/SetResponse", "{\"response\":{\"id\":\"j1\",\"result\":{\"done\":\"yes\"}}}"));
            Assert.Equal("yes", pool.GetResponse("j1").Result["done"]);
        }
    }
}
