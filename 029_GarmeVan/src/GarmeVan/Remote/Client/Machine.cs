using System.Net;
using System.Xml;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.LogMessages;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using Dralevio.Longinus.Common.JobSystem;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;
using LoggerFactory = Dralevio.Framework.Diagnostic.LoggerFactory;

namespace GarmeVan.Remote.Client
{
    /// <summary>
    /// One remote-managed machine of the service: the service locator of its components. Start creates the in-memory
    /// blackboard, the kiosk job pool, the application tracker, the statistics, the message log and the maintenance screen, then loads the components of the loader configuration
    /// (Loader.config/Components: Component, Set and Activate elements) with this machine as their locator.
    /// </summary>
    public sealed class Machine : IServiceLocator
    {
        public static event Action<Machine, ServerInfo> Registered;

        public static event Action<Machine> Unregistered;

        private readonly ILogger log;
        private readonly IGlobalServiceTable globalServiceTable;
        private readonly IEventBroker eventBroker = new k_EventBroker();
        private readonly string appDirectory;
        private readonly Func<bool> vncDllExists;
        private IComponentLoader componentLoader;
        private IClientRegistration registration;

        public Machine(LoggerFactory loggerFactory, IGlobalServiceTable globalServiceTable, string appDirectory, Func<bool> vncDllExists)
        {
            this.log = loggerFactory.Create("Machine");
            this.globalServiceTable = globalServiceTable;
            this.appDirectory = appDirectory;
            this.vncDllExists = vncDllExists;
            this.globalServiceTable.TryRegister<ILoggerFactory>(loggerFactory);
        }

        public IProductEnvironmentDescription EnvironmentDescription => this.Find<IProductEnvironmentDescription>();

        public void Start(XmlDocument loaderConfig, Action<IProductEnvironmentDescription> createDirectories)
        {
            var blackboardManager = new k_BlackboardManager();
            Register<IBlackboardManager>(blackboardManager);
            Register<IMultiBlackboardManager>(blackboardManager);
            Register<IJobPool>(new k_BlackboardJobPool(blackboardManager, k_ClassPath<Local.RemoteClient.IncomingJobs>.FP));
            Register<IAppTracker>(new k_AppTracker());
            Register<IStatisticsManager>(new k_StatisticsManager());
            var logManager = new k_LogManager("RemoteClient");
            Register<ILogManager>(logManager);
            Register<IMessageLogWithTime>(logManager);
            Register<IMaintenanceScreenManager>(new k_MaintenanceScreenManager(blackboardManager));

            this.componentLoader = new k_ComponentLoader(this.eventBroker, this);
            var namespaceManager = new XmlNamespaceManager(loaderConfig.NameTable);
            namespaceManager.AddNamespace("c", k_ComponentLoader.Namespace);
            var components = (XmlElement)loaderConfig.SelectSingleNode("/c:Loader.config/c:Components", namespaceManager)
                             ?? throw new XmlException("Loader.config/Components missing");
            this.componentLoader.LoadConfiguration(components);

            createDirectories(EnvironmentDescription);

            if (this.TryFind(out this.registration))
            {
                this.registration.RegistrationChanged += OnRegistrationChanged;
            }

            this.log.Info("Machine started with {0} components.", this.componentLoader.ActiveComponents.Length);
        }

        public Task StopAsync(bool windowsShutdown)
        {
            if (this.registration != null)
            {
                this.registration.RegistrationChanged -= OnRegistrationChanged;
            }

            IComponent[] components = this.componentLoader?.ActiveComponents ?? Array.Empty<IComponent>();
            foreach (IComponent component in components.Reverse())
            {
                try
                {
                    (component as IActivatable)?.Deactivate();
                    component.Dispose();
                }
                catch (Exception ex)
                {
                    this.log.Warn(ex, "Disposing component {0} failed: {1}", component.GetType().Name, ex.Message);
                }
            }

            this.componentLoader = null;
            this.log.Info(windowsShutdown ? "Machine stopped (Windows shutdown)." : "Machine stopped.");
            return Task.CompletedTask;
        }

        public IEventBroker GetEventBroker() => this.eventBroker;

        public void SendSystemEvent(string source, e_SystemActivityEvent activityEvent)
        {
            if (this.TryFind(out ISessionInformation sessionInformation))
            {
                sessionInformation.SendSystemEvent(source, activityEvent);
            }
        }

        public void SendUserEvent(string fullUserName, e_SystemActivityEvent activityEvent)
        {
            if (this.TryFind(out ISessionInformation sessionInformation))
            {
                sessionInformation.SendUserEvent(fullUserName, activityEvent);
            }
        }

        public void LogMessage(e_LogMessageType messageType, e_LogLevel level, string text, Dictionary<string, string> parameters)
        {
            if (this.TryFind(out IMessageLogWithTime messageLog))
            {
                messageLog.Write((short)messageType, level, "RemoteClient", text, parameters);
            }
        }

        /// <summary>The server connection hands no IPv6 address of this client on: the caller reads the interfaces.</summary>
        public bool TryGetClientIpV6Address(out IPAddress address)
        {
            address = null;
            return false;
        }

        /// <summary>The arguments SessionMonitor.exe is started with: none are known here (SessionMonitor is not in the repo).</summary>
        public string BuildVncSettingsArgumentString() => string.Empty;

        public object FindService(Type serviceType)
        {
            if (serviceType == typeof(IGlobalServiceTable))
            {
                return this.globalServiceTable;
            }

            if (serviceType == typeof(IEventBroker))
            {
                return this.eventBroker;
            }

            object service = this.globalServiceTable.FindService(serviceType);
            if (service == null && serviceType == typeof(IEnvironmentDescription))
            {
                service = this.globalServiceTable.FindService(typeof(IProductEnvironmentDescription));
            }

            foreach (IComponent component in this.componentLoader?.ActiveComponents ?? Array.Empty<IComponent>())
            {
                service ??= component.FindService(serviceType);
            }

            return service;
        }

        private void Register<TService>(TService service) where TService : class => this.globalServiceTable.TryRegister(service);

        private void OnRegistrationChanged(IClientRegistration sender, e_RegistrationChange changeType)
        {
            if (sender.IsRegistered)
            {
                Registered?.Invoke(this, sender.GetRegistrationData());
            }
            else
            {
                Unregistered?.Invoke(this);
            }
        }
    }
}
