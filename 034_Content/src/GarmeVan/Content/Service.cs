/*
 * Runs the content service as a Windows service, which can also be started directly through
 * IService.Start. Dependencies come from a DryIoc container. OnStart runs Init once, then starts
 * the file configuration provider, the message server and finally the message client, each step
 * but the last wrapped in ServiceDiagnostics.Run. OnStop stops the provider before the server. A
 * failed start sets exit code 1064, flushes NLog and rethrows.
 */
using DryIoc;
using JsonRPC;
using NLog;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Services;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Content {
    public sealed partial class Service : ServiceBase, IService {
        /// <summary>
        /// Win32 code for an exception raised inside a service, set as ExitCode when OnStart fails.
        /// </summary>
        private const int ErrorExceptionInService = 1064;

        private FileConfigurationProvider _broker;
        private readonly Container container;
        /// <summary>
        /// Set only after Init returns, so a throwing Init is retried on the next OnStart while a
        /// successful one never runs twice.
        /// </summary>
        private bool _serviceInitialized;
        private BootstrapHost _bootstrapHost;
        private MessageServer _listener;
        private MessageClient _listenerClient;
        private ILogger _logger;

        public Service() {
            ServiceName = EmbeddedStrings.Lookup(-1726078415);

            container = new Container();

            // If the executing assembly is not in the current directory, the working directory
            // moves to the assembly's folder so relative paths resolve beside it.
            string directory = Directory.GetCurrentDirectory();
            string name = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            if (File.Exists(Path.Combine(directory, name)))
                return;

            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        private void ListenerClient_ConnectorError(MessageClient client) {
            NLog.LogManager.GetLogger("ContentService").Error("Content Service internal listener client connector failed");
            // Waits up to five seconds so the error is written before Environment.Exit(-1) ends
            // the process.
            NLog.LogManager.Flush(TimeSpan.FromSeconds(5));
            Environment.Exit(-1);
        }

        private void Listener_ClientAuthorizing(MessageServer server, ClientConnection client, IClientConnectionAuthorizator authorizator) {
            Logger.Error("Content Service listener client has lost connection: " + client.GetClientConnectionInfo() + " - Killing Content Service. Expect watchdog to restart Content Service and GarmeVan.", "ContentService", LogType.Exception, null);
        }

        public ILogger Logger {
            get {
                return _logger;
            }

            private set {
                _logger = value;
            }
        }

        public void Start(string[] args) {
            OnStart(args);
        }

        protected override void OnStart(string[] args) {
            NLog.Logger logger = NLog.LogManager.GetLogger("ContentService");
            Stopwatch stopWatch = Stopwatch.StartNew();
            logger.Info("OnStart");

            // Reset on each start so a 1064 left by an earlier failed attempt is not reported
            // again.
            ExitCode = 0;
            try {
                // Extra time applies only under the service controller, so interactive runs skip
                // it; 120 s becomes 120000 ms.
                if (!Environment.UserInteractive)
                    RequestAdditionalTime((int) TimeSpan.FromSeconds(120).TotalMilliseconds);

                if (!_serviceInitialized) {
                    ServiceDiagnostics.Run("Init()", Init);
                    _serviceInitialized = true;
                }
                logger.Info("{0}: Init service OK", stopWatch.Elapsed);

                // The provider starts before the server and client; an exception here skips the
                // later steps.
                ServiceDiagnostics.Run("Broker.Start()", _broker.Start);
                logger.Info("{0}: _broker.Start OK", stopWatch.Elapsed);

                ServiceDiagnostics.Run("listener.Start", _listener.Start);
                StartListener();

                base.OnStart(args);
                logger.Info("{0}: base.OnStart OK", stopWatch.Elapsed);
            }
            catch (Exception ex) {
                ExitCode = ErrorExceptionInService;
                // Rethrowing lets the caller or the service controller see that the start failed.
                ServiceDiagnostics.Failure(string.Format("{0}: !!! OnStart ERROR", stopWatch.Elapsed), ex);
                NLog.LogManager.Flush(TimeSpan.FromSeconds(5));
                throw;
            }
        }

        protected override void OnStop() {
            // The null-conditional calls let OnStop run even when OnStart failed before these
            // members were set.
            ServiceDiagnostics.Run("garmeVan.Shutdown", ShutdownGarmeVans);
            ServiceDiagnostics.Run("listener.Stop()", () => _listener?.Stop());
            base.OnStop();
        }

        /// <summary>
        /// ServiceBase.Stop leads to OnStop, so this path shuts down the same way as the
        /// controller's.
        /// </summary>
        void IService.Stop() {
            Stop();
        }

        /// <summary>
        /// Gives the client 60 seconds to start and returns its result.
        /// </summary>
        private bool StartListener() {
            return _listenerClient.Start(new MessageClientStartOptions {
                Timeout = TimeSpan.FromSeconds(60)
            });
        }

        private ILogger InitLogger() {
            return container.Resolve<ILogger>();
        }

        private BootstrapHost InitBootstrapHost() {
            return container.Resolve<BootstrapHost>();
        }

        private FileConfigurationProvider InitBrokerProcessManager() {
            return container.Resolve<FileConfigurationProvider>();
        }

        private MessageServer InitServer() {
            return container.Resolve<MessageServer>();
        }

        void ShutdownGarmeVans() {
            _broker?.Stop();
        }
    }
}
