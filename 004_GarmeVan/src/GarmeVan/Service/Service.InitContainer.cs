using DryIoc;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Common.Module;
using GarmeVan.Service.Modules;
using GarmeVan.SiteRemote;

namespace GarmeVan.Service
{
    public sealed partial class Service
    {
        private const string ClientAuthorizatorKey = "ServiceClientAuthorizator";

        /// <summary>
        /// Creates the container with the service's modules (singletons). The pipe server and the runtime service take the
        /// client authorizator that <see cref="SetEnvironmentForJsonRPC"/> registers afterwards, so they are built on first resolve.
        /// </summary>
        private void InitContainer()
        {
            m_Container = new Container();
            m_Container.RegisterInstance<IContainer>(m_Container);
            m_Container.RegisterInstance(m_Logger);
            m_Container.RegisterInstance(JsonSerializerHelper.DefaultSerializer);
            m_Container.RegisterDelegate(r => NetPipeServer.MessageServer(MessageServerNames.Service, null, WellKnownPipeSecurities.World,
                r.Resolve<IClientConnectionAuthorizator>(ClientAuthorizatorKey)), Reuse.Singleton);
            m_Container.RegisterDelegate(r => r.Resolve<MessageServer>().Handler, Reuse.Singleton);
            m_Container.Register<IFileSystem, FileSystem>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceApplicationEntry, GarmeVanServiceApplicationEntry>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceKeyboardDriver, GarmeVanServiceKeyboardDriver>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceLan, GarmeVanServiceLan>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceWifi, GarmeVanServiceWifi>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceMiniDump, GarmeVanServiceMiniDump>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServicePrinters, GarmeVanServicePrinters>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceSecureData, GarmeVanServiceSecureData>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceSystem, GarmeVanServiceSystem>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceUsers, GarmeVanServiceUsers>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceProcesses, GarmeVanServiceProcesses>(Reuse.Singleton);
            m_Container.Register<IGarmeVanServiceStartup, GarmeVanServiceStartup>(Reuse.Singleton);
            m_Container.Register<UserSessionManager, UserSessionManager>(Reuse.Singleton);
            m_Container.Register<PendingUpdateMonitor, PendingUpdateMonitor>(Reuse.Singleton);
            m_Container.RegisterDelegate<IGarmeVanServiceRuntime>(r => new RuntimeService(r.Resolve<IGarmeVanServiceLogger>(),
                r.Resolve<IGarmeVanServiceMiniDump>(), r.Resolve<UserSessionManager>(),
                r.Resolve<IClientConnectionAuthorizator>(ClientAuthorizatorKey), r.Resolve<PendingUpdateMonitor>()), Reuse.Singleton);
            m_Container.Register<IRemoteClientPortResolver, RegistryPortResolver>(Reuse.Singleton);
            m_Container.Register<IAppTrackerService, AppTrackerService>(Reuse.Singleton);
            m_Container.Register<IMessageLogService, MessageLogService>(Reuse.Singleton);
            m_Container.Register<RemoteActivityReporter, RemoteActivityReporter>(Reuse.Singleton);
        }
    }
}
