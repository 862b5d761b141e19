using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Configuration;
using Dralevio.Configuration.Manager;
using Dralevio.Data;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Screenshot;
using Dralevio.Longinus.Client.Watchdog;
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
            Host = CreateHostBuilder(new[] { "--loglevel", "Warning", "--environment", "Development" }, port, false)
                .ConfigureServices(services => services.AddSingleton<IServiceLocator>(Machine)).Build();
            Host.Start();
            Http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}/SrcService/") };
        }

        /// <summary>Program.CreateHostBuilder with the program's Kestrel options (HKLM) replaced by a loopback port; without its MachineService unless kept.</summary>
        public static IHostBuilder CreateHostBuilder(string[] args, int port, bool keepMachineService) => Program.CreateHostBuilder(args).ConfigureServices(services =>
        {
            foreach (var d in services.Where(d => !keepMachineService && d.ServiceType == typeof(IHostedService) && d.ImplementationFactory != null
                                                  || d.ImplementationInstance is ConfigureNamedOptions<KestrelServerOptions> c && c.Action?.Method.DeclaringType?.DeclaringType == typeof(Program)).ToList())
            {
                services.Remove(d);
            }
            services.Configure<KestrelServerOptions>(o => o.Listen(IPAddress.Loopback, port));
        });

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
            Assert.True(response.StatusCode == HttpStatusCode.OK, response.StatusCode + " " + response.Content.ReadAsStringAsync().Result);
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
        [Fact]
        public void Blackboard_KeysAreSetReadFilteredAndRemoved_OnlyScalarValues_OnlyCustomFiltersDeleted()
        {
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Put, "Blackboard/Keys/Local.Custom.Color", "{\"value\":\"red\",\"expirationTime\":\"2099-01-01T00:00:00Z\"}").StatusCode);
            Assert.Equal("red", (string)host.Json(host.Send(HttpMethod.Get, "Blackboard/Keys/Local.Custom.Color"))["value"]!);
            Assert.Single(host.Json(host.Send(HttpMethod.Get, "Blackboard/Keys/Filters/Local.Custom.*")).AsArray());

            Assert.Equal(HttpStatusCode.BadRequest, host.Send(HttpMethod.Put, "Blackboard/Keys/Local.Custom.Obj", "{\"value\":{\"a\":1},\"expirationTime\":\"2099-01-01T00:00:00Z\"}").StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, host.Send(HttpMethod.Delete, "Blackboard/Keys/Filters/Local.*").StatusCode);
            host.Json(host.Send(HttpMethod.Delete, "Blackboard/Keys/Filters/Local.Custom.*"));
            Assert.Equal(HttpStatusCode.NotFound, host.Send(HttpMethod.Get, "Blackboard/Keys/Local.Custom.Color").StatusCode);
        }

        [Fact]
        public void AppTracking_ReachesSessionInformationAndTracker_UnknownEventNameFails()
        {
            var events = new List<(string, e_SystemActivityEvent, DateTimeOffset)>();
            host.Machine.FindThrow<ISessionInformation>().AppEvent += e => events.Add(e);
            host.Machine.FindThrow<IAppTracker>().Add(new k_ApplicationConfiguration { DisplayName = "Kiosk" });

            host.Json(host.Send(HttpMethod.Put, "Apps/NotifyStarted", "{\"application\":{\"name\":\"Kiosk\"}}"));
            Assert.Equal(("Kiosk", e_SystemActivityEvent.AppStarted), (events.Single().Item1, events.Single().Item2));
            Assert.Equal(HttpStatusCode.BadRequest, host.Send(HttpMethod.Put, "Apps/NotifyStarted", "{}").StatusCode);

            Assert.True((bool)host.Json(host.Send(HttpMethod.Get, "Apps/Kiosk/IsRegistered"))["registered"]!);
            Assert.False((bool?)host.Json(host.Send(HttpMethod.Get, "Apps/Other/IsRegistered"))["registered"] ?? false);
            host.Json(host.Send(HttpMethod.Put, "Apps/NotifyRunningState", "{\"application\":{\"name\":\"Kiosk\"}}"));
            Assert.NotNull(host.Json(host.Send(HttpMethod.Get, "Apps/Kiosk/RunningStateStamp"))["timeStamp"]);

            host.Json(host.Send(HttpMethod.Put, "Apps/NotifyEvent", "{\"application\":{\"name\":\"Kiosk\"},\"event\":\"IdleStarted\"}"));
            Assert.Equal(HttpStatusCode.InternalServerError, host.Send(HttpMethod.Put, "Apps/NotifyEvent", "{\"application\":{\"name\":\"Kiosk\"},\"event\":\"Bogus\"}").StatusCode);
        }

        [Fact]
        public void MessagesAndSessionEvents_AreWritten_RequestsWithoutContentAreRefused()
        {
            var log = host.Machine.FindThrow<ILogManager>();
            int count = log.MessageCount;
            host.Json(host.Send(HttpMethod.Post, "Messages", "{\"message\":{\"level\":\"LOG_LEVEL_ERROR\",\"type\":7,\"facility\":\"Kiosk\",\"text\":\"paper out\"}}"));
            Assert.Equal(count + 1, log.MessageCount);
            Assert.Equal(HttpStatusCode.BadRequest, host.Send(HttpMethod.Post, "Messages", "{}").StatusCode);

            host.Json(host.Send(HttpMethod.Post, "SessionEvents", "{\"source\":\"Kiosk\",\"event\":20}"));
            Assert.Equal(HttpStatusCode.BadRequest, host.Send(HttpMethod.Post, "SessionEvents", "{\"event\":20}").StatusCode);
        }

        [Fact] // the kiosk's levels (041 LogLevel) keep their numbers when 027 casts them onto e_LogLevel
        public void KioskMessageLevel_ArrivesAsTheClientsLevel()
        {
            host.Json(host.Send(HttpMethod.Post, "Messages", "{\"message\":{\"level\":\"LOG_LEVEL_ERROR\",\"type\":7,\"facility\":\"Kiosk\",\"text\":\"coin jam\"}}"));
            Assert.Equal(e_LogLevel.Error, host.Machine.FindThrow<ILogManager>().LastMessages.Last(m => m.Text == "coin jam").Level);
        }

        [Fact] // 031/038 through the loader's configuration manager: an element the file lacks is not found; one it holds is read on every call
        public void ConfigurationElements_NotFoundWhereTheFileLacksThem_ReadAgainOnEveryCall()
        {
            var manager = host.Machine.FindThrow<IConfigurationManager>();
            string path = Path.Combine(host.Directory, "RemoteClient.config");
            File.WriteAllText(path, "<Configuration/>");
            Assert.Null(manager.TryGetElement<k_ConnectionStringSettings>("Default", "ConnectionStrings"));
            Assert.Throws<k_ConfigurationNotFoundException>(() => host.Machine.GetConfigurationElement<k_ConnectionStringSettings>("Default", "ConnectionStrings"));

            File.WriteAllText(path, "<Configuration><ConnectionStrings><Add Name='Default' ConnectionString='Data Source=db' /></ConnectionStrings></Configuration>");
            var configuration = manager.GetConfiguration("Default");
            Assert.Equal("Data Source=db", k_ConnectionStringSettings.GetConnection(configuration, "Default").ConnectionString);
            Assert.Equal("Data Source=db", k_ConnectionStringSettings.GetConnection(configuration, "Default").ConnectionString);
        }

        [Fact]
        public void DefaultConfiguration_IsWrittenAndReadAsBase64_EmptyDataIsRefused()
        {
            string data = Convert.ToBase64String(Encoding.UTF8.GetBytes("<configuration />"));
            host.Json(host.Send(HttpMethod.Put, "Configurations", "{\"dataAsBase64String\":\"" + data + "\"}"));
            Assert.Equal(data, (string)host.Json(host.Send(HttpMethod.Get, "Configurations"))["dataAsBase64String"]!);
            Assert.Equal(HttpStatusCode.BadRequest, host.Send(HttpMethod.Put, "Configurations", "{}").StatusCode);
        }

        [Fact]
        public void RegistrationAndConnectionState_OfAnUnregisteredClient()
        {
            Assert.False((bool?)host.Json(host.Send(HttpMethod.Get, "Registration"))["isRegistered"] ?? false);
            Assert.Equal(HttpStatusCode.OK, host.Send(HttpMethod.Get, "Registration/AutoRegistrationStatus").StatusCode);
            Assert.False((bool?)host.Json(host.Send(HttpMethod.Get, "States/ConnectionToServer"))["isConnected"] ?? false);
            host.Json(host.Send(HttpMethod.Delete, "Registration", "{}"));
        }

        [Fact]
        public void ApiDescription_IsServedUnderThePathBase()
        {
            Assert.NotNull(host.Json(host.Send(HttpMethod.Get, "swagger/v1/swagger.json"))["paths"]!["/Jobs/{methodPrefix}"]);
        }
    }

    /// <summary>
    /// The remote client's service as Program.CreateHostBuilder builds it: its own MachineService, whose machine loads the
    /// components of the program's Loader.config resource (Kestrel's options replaced as above). The product's data directory
    /// ($(AppCommonDataDirectory), under /usr/share here) is a temporary one, set through the loader configuration file the
    /// program reads beside its assembly: the resource's text with that one name replaced. The start stops once the components
    /// are loaded, where MachineService gives the machine's directories Windows access rules (SecurityIdentifier: host's edge).
    /// </summary>
    public sealed class RemoteClientService : IDisposable
    {
        public static readonly string LoaderConfigFile = typeof(Program).Assembly.Location + ".loader.config";
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "RemoteClientService." + Guid.NewGuid().ToString("N"));
        public readonly IHost Host;
        public readonly IServiceLocator Locator;

        public static void WriteLoaderConfig(string dataDirectory) => File.WriteAllText(LoaderConfigFile,
            new ResourceManager("GarmeVan.Remote.Client.Properties.Resources", typeof(Program).Assembly).GetString("Loader.Config")!.Replace("$(AppCommonDataDirectory)", dataDirectory));

        /// <param name="mainConfig">the product's main configuration file (Loader.config: "$(ProductConfigDirectory)\RemoteClient.config"); null: none</param>
        public RemoteClientService(string mainConfig = "<Configuration />")
        {
            // One watchdog a process (Watchdog.Create): made first with the watchdog tests' Linux host, which those tests need in it.
            RuntimeHelpers.RunClassConstructor(typeof(DralevioLonginusClientWatchdog.WatchdogTests).TypeHandle);
            string data = Path.Combine(Directory, "data");
            System.IO.Directory.CreateDirectory(data);
            if (mainConfig != null)
            {
                File.WriteAllText(data + "\\RemoteClient.config", mainConfig);
            }
            WriteLoaderConfig(data);
            try
            {
                Host = RemoteClientHost.CreateHostBuilder(new[] { "--loglevel", "Warning" }, 0, true).Build();
                Locator = Host.Services.GetRequiredService<IServiceLocator>();
                Assert.Throws<PlatformNotSupportedException>(() => Host.Start());
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            Host?.StopAsync().Wait();
            Host?.Dispose();
            File.Delete(LoaderConfigFile);
            System.IO.Directory.Delete(Directory, true);
        }
    }

    public class RemoteClientServiceTests
    {
        [Fact] // 020 k_ComponentLoader, 029 Machine: the watchdog runs from the machine's start to its stop
        public void Watchdog_IsActivatedWithTheMachine_AndDeactivatedWithIt()
        {
            Watchdog watchdog;
            using (var service = new RemoteClientService())
            {
                watchdog = (Watchdog)service.Locator.FindThrow<IWatchdog>();
                Assert.True(watchdog.IsRunning());
            }
            Assert.False(watchdog.IsRunning());
        }

        [Fact] // 022 ProductSettings, 029 k_ServiceInstaller: /command addSettings takes the product's environment from the loader configuration
        public void Installer_ReadsTheProductEnvironmentOfTheLoaderConfiguration()
        {
            string data = Path.Combine(Path.GetTempPath(), "RemoteClientInstaller." + Guid.NewGuid().ToString("N"));
            RemoteClientService.WriteLoaderConfig(data);
            try
            {
                // addSettings comes to this step after the firewall exceptions (firewall COM objects: host's edge)
                var environment = (IProductEnvironmentDescription)typeof(k_ServiceInstaller).GetMethod("LoadEnvironment", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!;
                Assert.Equal(data, environment.ProductConfigDirectory);
            }
            finally
            {
                File.Delete(RemoteClientService.LoaderConfigFile);
            }
        }

        [Fact] // 029 Loader.config (044 beside it): certificates accepted, the event log bridged, rules and monitored applications configured
        public void LoaderConfig_StartsEveryComponentWithItsConfiguration()
        {
            using var service = new RemoteClientService("<Configuration><Watchdog><Rules><Rule Name='monitor' IntervalInMs='60000'><TestActions><Action ActionId='ProcessRunningTest'/></TestActions></Rule></Rules></Watchdog>"
                                                        + "<MonitoredApps><Applications><Application DisplayName='Kiosk'/></Applications></MonitoredApps></Configuration>");
#pragma warning disable SYSLIB0014
            Assert.NotNull(ServicePointManager.ServerCertificateValidationCallback);
#pragma warning restore SYSLIB0014
            Assert.NotNull(service.Locator.FindService(Type.GetType("Dralevio.Longinus.Client.IOperationSystemEventLogListener, GarmeVan.Remote.Client.Windows", true)));
            Assert.Contains(service.Locator.FindThrow<IWatchdog>().Rules, r => r.Name == "monitor");
            Assert.Contains(service.Locator.FindThrow<IAppTracker>().GetAllInfos(), a => a.UniqueName == "Kiosk");
        }

        [Fact] // 029 Loader.config with the defaults shipped beside the program: no main configuration in the data directory, every component loaded and activated
        public void LoaderConfig_StartsEveryComponent_WithoutAMainConfiguration()
        {
            using var service = new RemoteClientService(null);
            Assert.NotNull(service.Locator.FindService(Type.GetType("Dralevio.Longinus.Client.IOperationSystemEventLogListener, GarmeVan.Remote.Client.Windows", true)));
            Assert.True(((Watchdog)service.Locator.FindThrow<IWatchdog>()).IsRunning());
        }

        [Fact] // 044 ProcessLocator, the Windows component's IProcessHelper: WQL reads a backslash as an escape, so a path's backslashes are doubled in the query (WMI itself: host's edge)
        public void ProcessLocator_DoublesThePathsBackslashesInItsWqlQuery()
        {
            using var service = new RemoteClientService();
            var formatQuery = service.Locator.FindThrow<IProcessHelper>().GetType().GetMethod("FormatQuery", BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(int?), typeof(string) })!;
            Assert.EndsWith(@" And ExecutablePath Like 'C:\\Kiosk\\%.exe'", (string)formatQuery.Invoke(null, new object?[] { null, @"C:\Kiosk\*.exe" })!);
        }

        [Fact] // 044 ProcessLocator: a search by path and arguments looks for the path inside the command line, as the arguments follow it there
        public void ProcessLocator_LooksForThePathFollowedByTheArguments()
        {
            using var service = new RemoteClientService();
            var formatQuery = service.Locator.FindThrow<IProcessHelper>().GetType().GetMethod("FormatQuery", BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(int?), typeof(string), typeof(string) })!;
            Assert.Equal(@" And CommandLine Like '%C:\\Kiosk\\app.exe%'", (string)formatQuery.Invoke(null, new object?[] { null, @"C:\Kiosk\app.exe", "-kiosk" })!);
        }

        [Fact] // 029 Machine: the kiosk job pool's keys lie under Local.RemoteClient.IncomingJobs.
        public void KioskJobPool_KeepsItsJobsUnderItsBlackboardPath()
        {
            using var service = new RemoteClientService();
            service.Locator.FindThrow<IJobPool>().AddJobInfo(new k_JobInfo { Job = new k_Job { Id = "j1", Method = "KIOSK_Restart" } }, TimeSpan.FromMinutes(5));
            Assert.Contains("Local.RemoteClient.IncomingJobs.JobInfo.j1", service.Locator.FindThrow<IBlackboardManager>().Get(null).FindAll("Local.*").Select(p => p.Key));
        }
    }

    public class RemoteClientProgramTests
    {
        [Fact]
        public void InstallerCommand_WithoutOrWithUnknownSubcommand_ExitsWith2Or1()
        {
            Assert.Equal(2, Program.Main(new[] { "/command" }).Result);
            Assert.Equal(1, Program.Main(new[] { "-COMMAND", "foo" }).Result);
        }

        [Theory]
        [InlineData(new[] { "--loglevel", "warning" }, Microsoft.Extensions.Logging.LogLevel.Warning)]
        [InlineData(new[] { "--loglevel", "verbose" }, Microsoft.Extensions.Logging.LogLevel.Information)]
        [InlineData(new string[0], Microsoft.Extensions.Logging.LogLevel.Debug)]
        public void ConsoleLogLevel_FromCommandLine(string[] args, Microsoft.Extensions.Logging.LogLevel expected)
        {
            using IHost host = Program.CreateHostBuilder(args).Build();
            var options = host.Services.GetRequiredService<IOptions<MachineServiceOptions>>().Value;
            Assert.Equal(expected, options.ConsoleLogLevel);
            Assert.True(options.ConsoleLogging);
        }
    }
}
