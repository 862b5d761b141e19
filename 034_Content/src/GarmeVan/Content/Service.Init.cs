using System;
using System.IO;
using DryIoc;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.SiteRemote;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Content {
    public sealed partial class Service {
        /// <summary>The local package configuration (remote URL, content folder) that the settings broker reads.</summary>
        internal static readonly string PackageConfigPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "ContentService", "PackageConfig.json");

        /// <summary>
        /// Fills the container (single instances) and takes the logger, the settings broker, the node host, the pipe server
        /// for the runtime and the client to the GarmeVan service from it.
        /// </summary>
        private void Init() {
            container.RegisterDelegate(r => NetPipeClient.MessageClient(MessageServerNames.Service, "ContentService"), Reuse.Singleton);
            container.RegisterDelegate<ILogger>(r => new GarmeVan.Modules.Logger.Logger(r.Resolve<MessageClient>(), "ContentService"), Reuse.Singleton);
            container.RegisterInstance(JsonSerializerHelper.DefaultSerializer);
            container.RegisterInstance(JsonSerializerHelper.DefaultSerializerSettings);
            container.RegisterDelegate<IEnvironment>(r => new GarmeVan.Modules.Environment.Environment(r.Resolve<JsonSerializer>()), Reuse.Singleton);
            container.RegisterDelegate(r => r.Resolve<MessageClient>().GetProxy<IGarmeVanServiceRuntime>(), Reuse.Singleton);
            container.RegisterDelegate(r => r.Resolve<MessageClient>().GetProxy<IGarmeVanServiceSecureData>(), Reuse.Singleton);
            container.Register<IRemoteClientPortResolver, RegistryPortResolver>(Reuse.Singleton);
            container.Register<IClientRegistrationService, ClientRegistrationService>(Reuse.Singleton);
            container.Register<IBlackboardService, BlackboardService>(Reuse.Singleton);
            container.RegisterDelegate(r => new FileConfigurationProvider(r.Resolve<JsonSerializer>(), r.Resolve<ILogger>(),
                r.Resolve<IGarmeVanServiceSecureData>(), r.Resolve<IClientRegistrationService>(), PackageConfigPath), Reuse.Singleton);
            container.RegisterDelegate<IConfigurationProvider>(r => r.Resolve<FileConfigurationProvider>(), Reuse.Singleton);
            container.Register<CallbackEmitter, CallbackEmitter>(Reuse.Singleton);
            container.Register<ContentService, ContentService>(Reuse.Singleton);
            container.RegisterDelegate<IGarmeVanContentService>(r => r.Resolve<ContentService>(), Reuse.Singleton);
            container.Register<ContentServiceEndpoint, ContentServiceEndpoint>(Reuse.Singleton);
            container.Register<ScreensaverService, ScreensaverService>(Reuse.Singleton);
            container.RegisterDelegate<IScreensaverService>(r => r.Resolve<ScreensaverService>(), Reuse.Singleton);
            container.Register<BootstrapService, BootstrapService>(Reuse.Singleton);
            container.RegisterDelegate<IBootstrapService>(r => r.Resolve<BootstrapService>(), Reuse.Singleton);
            container.Register<IJsonRpc<IBootstrapService>, JsonRpcHandler<IBootstrapService>>(Reuse.Singleton);
            container.Register<GarmeVanWatcher, GarmeVanWatcher>(Reuse.Singleton);
            container.Register<BootstrapHost, BootstrapHost>(Reuse.Singleton);
            container.RegisterDelegate(r => {
                var server = NetPipeServer.MessageServer(MessageServerNames.ContentService);
                server.Handler.RegisterInstance(r.Resolve<ContentServiceEndpoint>());
                server.Handler.RegisterInstance(r.Resolve<GarmeVanWatcher>());
                server.ClientNotAuthorized += Listener_ClientAuthorizing;
                return server;
            }, Reuse.Singleton);

            container.Resolve<ScreensaverService>().InitContentService(container.Resolve<ContentServiceEndpoint>());

            Logger = InitLogger();
            _broker = InitBrokerProcessManager();
            _bootstrapHost = InitBootstrapHost();
            _listener = InitServer();
            _listenerClient = container.Resolve<MessageClient>();
            _listenerClient.Disconnected += ListenerClient_ConnectorError;
        }

        /// <summary>Disposes what the container created (the logger's thread, the node host, the pipes).</summary>
        protected override void Dispose(bool disposing) {
            if (disposing)
                container.Dispose();
            base.Dispose(disposing);
        }
    }
}
