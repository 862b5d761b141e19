using System;
using System.IO;
using System.Reflection;
using System.Threading;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Module;
using GarmeVan.Content;
using GarmeVan.SiteRemote;
using GarmeVan.Tests.SiteRemote;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.Content
{
    public class ContentServiceTests
    {
        private const string Registered = "{\"isRegistered\":true,\"machineGuid\":\"0b7f5a52-4f43-4a39-9f57-3a6a4c1f2f10\"," +
            "\"registrationTokenBase64\":\"dG9rZW4=\",\"teamApplicationRoot\":\"/team\"," +
            "\"server\":{\"hostOrIpAddress\":\"server.test\",\"port\":8443,\"validateServerCertificate\":true}}";

        private static bool WaitUntil(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        // ContentService reads the entry assembly's folder (ClientSettings.json): the jobs run in a domain whose entry
        // assembly is the service exe, entered through its Main with no argument (ServiceBase.Run, which Mono leaves at once).
        private static readonly Lazy<AppDomain> ServiceDomain = new Lazy<AppDomain>(() =>
        {
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            var domain = AppDomain.CreateDomain("ContentService", null, new AppDomainSetup { ApplicationBase = directory });
            Assert.Equal(0, domain.ExecuteAssembly(Path.Combine(directory, "GarmeVan.ContentService.exe")));
            return domain;
        });

        private static void InServiceDomain(CrossAppDomainDelegate body) => ServiceDomain.Value.DoCallBack(body);

        private static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        // the service as Main and OnStart build it (Init, broker, pipe server; OnStart stops at
        // RequestAdditionalTime under Mono, and StartListener's client to the absent GarmeVan service is left out: its loss
        // exits the process) with the device registered on the local API at the port 029 writes (RemoteClientContactPort):
        // the node process (stand-in script) runs and reports ready over stdio; the runtime's pipe serves IContentService
        // and IGarmeVanWatcher, and its disconnect ends "GarmeVan running".
        [Fact]
        public void StartedServiceRunsNodeAndServesTheRuntime() => InServiceDomain(RunStartedService);

        private static void RunStartedService()
        {
            using (var api = new LocalApi((method, path) => (200, Registered)))
            {
                using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DRALEVIO\GarmeVan"))
                    key.SetValue("RemoteClientContactPort", api.Port);
                Directory.CreateDirectory(Path.GetDirectoryName(BootstrapHost.ScriptPath));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContentServiceScript", "index.js"), BootstrapHost.ScriptPath, true);

                var service = new GarmeVan.Content.Service();
                try
                {
                    typeof(GarmeVan.Content.Service).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, null);
                    Field<FileConfigurationProvider>(service, "_broker").Start();
                    Field<MessageServer>(service, "_listener").Start();
                    var watcher = Field<Container>(service, "container").Resolve<GarmeVanWatcher>();

                    using (var client = NetPipeClient.MessageClient(MessageServerNames.ContentService, "GarmeVan.Runtime"))
                    {
                        Assert.True(client.Start(10000, false));
                        var content = client.GetProxy<IContentService>();
                        Assert.True(WaitUntil(() => content.State.IsReady));
                        client.GetProxy<IGarmeVanWatcher>().OnGarmeVanReady();
                        Assert.True(watcher.IsGarmeVanRunning);
                    }
                    Assert.True(WaitUntil(() => !watcher.IsGarmeVanRunning));
                }
                finally
                {
                    service.Dispose();
                }
            }
        }

        private static (ContentService content, JsonRpcHandler<IBootstrapService> handler, BootstrapService bootstrap, global::GarmeVan.Modules.Logger.Logger logger) Build(Provider provider)
        {
            var logger = new global::GarmeVan.Modules.Logger.Logger(NetPipeClient.MessageClient("GarmeVan.Tests.None", "test"), "ContentService");
            var serializer = JsonSerializerHelper.DefaultSerializer;
            var content = new ContentService(new CallbackEmitter(), serializer, logger, provider, new global::GarmeVan.Modules.Environment.Environment(serializer), null);
            var screensaver = new ScreensaverService();
            var bootstrap = new BootstrapService(screensaver, content, null, provider, logger);
            var handler = new JsonRpcHandler<IBootstrapService>(bootstrap, serializer, JsonSerializerHelper.DefaultSerializerSettings, logger);
            return (content, handler, bootstrap, logger);
        }

        // the node-facing API: dotted names reach properties, a configuration stored by name is served back, also
        // by a new instance (one file per name), and ready is triggered.
        [Fact]
        public void NodeApiStoresConfigurationsByName() => InServiceDomain(StoreConfigurationsByName);

        private static void StoreConfigurationsByName()
        {
            var name = "settings.dir-access.V" + Guid.NewGuid().ToString("N");
            var (content, handler, bootstrap, logger) = Build(new Provider());
            try
            {
                var answer = JObject.Parse(handler.Invoke("{\"method\":\"garmeVan.updateConfiguration\",\"id\":7,\"params\":[\"" + name + "\",{\"a\":1}]}"));
                Assert.Equal(7, (int)answer["id"]);
                Assert.True((bool)answer["result"]);
                Assert.False((bool)JObject.Parse(handler.Invoke("{\"method\":\"garmeVan.updateConfiguration\",\"id\":8,\"params\":[\"" + name + "\",{\"a\":1}]}"))["result"]);
                handler.Invoke("{\"method\":\"triggerReady\",\"id\":9,\"params\":[{}]}");
                Assert.True(bootstrap.State.IsReady);
            }
            finally
            {
                content.Dispose();
                logger.Dispose();
            }

            var (again, handler2, _, logger2) = Build(new Provider());
            try
            {
                var answer = JObject.Parse(handler2.Invoke("{\"method\":\"garmeVan.getConfigurationByName\",\"id\":1,\"params\":[\"" + name + "\"]}"));
                Assert.Equal(1, (int)answer["result"]["a"]);
            }
            finally
            {
                again.Dispose();
                logger2.Dispose();
            }
        }

        // error paths: malformed JSON is a parse error (-32700), an unknown method an internal error (-32603).
        [Fact]
        public void NodeApiAnswersErrors() => InServiceDomain(AnswerErrors);

        private static void AnswerErrors()
        {
            var (content, handler, _, logger) = Build(new Provider());
            try
            {
                Assert.Equal(-32700, (int)JObject.Parse(handler.Invoke("{nope"))["error"]["code"]);
                var unknown = JObject.Parse(handler.Invoke("{\"method\":\"garmeVan.noSuchMethod\",\"id\":3,\"params\":[]}"));
                Assert.Equal(-32603, (int)unknown["error"]["code"]);
                Assert.Equal(3, (int)unknown["id"]);
            }
            finally
            {
                content.Dispose();
                logger.Dispose();
            }
        }

        // the broker writes the package config when absent and maps the registration: registered gives the machine
        // guid and token, unregistered an empty guid (so the node process stops).
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BrokerMapsRegistration(bool registered)
        {
            var config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "PackageConfig.json");
            var logger = new global::GarmeVan.Modules.Logger.Logger(NetPipeClient.MessageClient("GarmeVan.Tests.None", "test"), "ContentService");
            using (var api = new LocalApi((method, path) => (200, registered ? Registered : "{\"isRegistered\":false}")))
            using (var broker = new FileConfigurationProvider(JsonSerializerHelper.DefaultSerializer, logger, null, new ClientRegistrationService(api), config))
            {
                int changes = 0;
                broker.ConfigurationChanged += (sender, e) => changes++;
                broker.Start();
                Assert.True(File.Exists(config));
                Assert.Equal(1, changes);
                Assert.Equal(registered ? "0b7f5a52-4f43-4a39-9f57-3a6a4c1f2f10" : string.Empty, broker.Configuration.MachineGuid);
                Assert.Equal(registered ? "dG9rZW4=" : string.Empty, broker.Configuration.MachineToken);
                broker.Stop();
            }
            logger.Dispose();
        }

        private sealed class Provider : IConfigurationProvider
        {
            public IConfiguration Configuration => new ContentSettings { ContentFilesFolder = Path.GetTempPath(), MachineGuid = "" };
            public event EventHandler<EventArgs> ConfigurationChanged { add { } remove { } }
        }
    }
}
