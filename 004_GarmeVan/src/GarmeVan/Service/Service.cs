/*
 * Runs the Windows service process. On start it builds a DryIoc container, registers a JSON-RPC
 * message server whose service endpoints are resolved lazily, wires up the watchdog ping/pong
 * checks and notifies the lifecycle modules. On stop it shuts these pieces down again. OnStart
 * must have run before any event handler fires, because OnSessionChange, OnPowerEvent and the
 * session helpers use fields that OnStart resolves from the container. Session change events use
 * IsGarmeVanSession to decide whether the affected user is a kiosk session, and then switch
 * specialized keyboard blocking on or off through the keyboard driver.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using DryIoc;
using JsonRPC;
using JsonRPC.Windows.NetPipes.Authorization;
using NLog;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Common.Services;
using GarmeVan.Common.User;
using GarmeVan.Watchdog;
using GarmeVan.Configuration;
using GarmeVan.Service.Modules;
using static GarmeVan.Common.Contracts.Logger.ILoggerExtensions;

namespace GarmeVan.Service
{
    public sealed partial class Service : ServiceBase, IService
    {
        /// <summary>
        /// If the file named after the executing assembly is not in the current directory, the
        /// working directory is moved to the assembly's folder. Relative paths such as
        /// ServicePong.log then resolve next to the binary, whichever directory the process was
        /// started from.
        /// </summary>
        private static void SetWorkingDirectory()
        {
            string currentDir = Directory.GetCurrentDirectory();
            var nonHostedExe = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
            if (!File.Exists(Path.Combine(currentDir, nonHostedExe)))
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        /// <summary>
        /// Setting CanHandleSessionChangeEvent and CanHandlePowerEvent is what makes ServiceBase
        /// deliver OnSessionChange and OnPowerEvent. AutoLog is off so ServiceBase writes no
        /// start/stop entries of its own; TryWriteEventLogEntry writes them instead.
        /// </summary>
        public Service()
        {
            SetWorkingDirectory();
            ServiceName = "GarmeVanServicePlus";
            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;
            AutoLog = false;

            m_Logger = new GarmeVanServiceLogger(null);
        }

        /// <summary>
        /// Created once on the first OnStart. The null check there means a later Start call reuses
        /// the existing container and message server instead of building them again.
        /// </summary>
        private Container m_Container;
        private IGarmeVanServiceKeyboardDriver _keyboardDriver;
        private MessageServer m_MessageServer;
        /// <summary>
        /// Holds the pong callback between the ExecuteCommand(128) issued by the pinger and the
        /// matching OnCustomCommand.
        /// </summary>
        private PongDelegate m_PongDelegate;
        private RuntimeService m_ServiceRuntime;
        private RemoteActivityReporter m_ActivityReporter;
        private IGarmeVanServiceSystem m_SystemProxy;
        private UserSessionManager m_UserSessionManager;
        private readonly IGarmeVanServiceLogger m_Logger;

        public IGarmeVanServiceLogger Logger => m_Logger;

        /// <summary>
        /// Gives callers that hold the IService interface the same startup path that the service
        /// control manager triggers.
        /// </summary>
        public void Start(string[] args) => OnStart(args);

        protected override void OnStart(string[] args)
        {
            var startupDuration = Stopwatch.StartNew();
            Logger.Info("Service starting.");

            try
            {
                // Extra start time is requested only when running under the service control
                // manager, because an interactive run has no start timeout to extend.
                if (!Environment.UserInteractive)
                {
                    // Since the OnStart can take a long time we configuring this in the OnStart method. 
                    RequestAdditionalTime((int)TimeSpan.FromMinutes(2).TotalMilliseconds);
                }

                // Order matters here. Every later step registers into or resolves from the
                // container, and the client authorizer is registered before InitMessageServer
                // resolves the message server.
                if (m_Container == null)
                {
                    Logger.Info("Calling init container.");
                    InitContainer();
                    Logger.Info($"Init container finished in {startupDuration.Elapsed}.");
                    CreatePerformanceCounterAggregator();
                    Logger.Info($"Creating performance counter aggregator took {startupDuration.Elapsed}.");
                    SetEnvironmentForJsonRPC();
                    InitMessageServer();
                }
            
                // Repeats the check from SetWorkingDirectory, so the working directory points at
                // the binary's folder again at every start.
                var currentDir = Directory.GetCurrentDirectory();
                var nonHostedExe = Path.GetFileName(Assembly.GetExecutingAssembly().Location);
                if (!File.Exists(Path.Combine(currentDir, nonHostedExe)))
                {
                    Directory.SetCurrentDirectory(
                        Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                }

                Logger.Info($"{ServiceName} has CWD set.");

                // The cast assumes the registered runtime is a RuntimeService. If it is not, the
                // InvalidCastException lands in the catch below and startup fails.
                m_ServiceRuntime = (RuntimeService)m_Container.Resolve<IGarmeVanServiceRuntime>();
                m_UserSessionManager = m_Container.Resolve<UserSessionManager>();
                _keyboardDriver = m_Container.Resolve<IGarmeVanServiceKeyboardDriver>();
                m_SystemProxy = m_Container.Resolve<IGarmeVanServiceSystem>();

                // Must come after InitMessageServer, because the pinger registers m_MessageServer
                // as a pingable component. It also comes before the server starts.
                InstallPinger();

                m_MessageServer.Start();
                foreach (var module in GetServiceModules())
                {
                    module.OnServiceStarting();
                }

                Logger.Info($"{ServiceName}.OnStart() finished.");
                TryWriteEventLogEntry("Service has started.", EventLogEntryType.Information);
                Logger.Info($"Starting the service took in total {startupDuration.Elapsed}.");
            }
            catch (Exception ex)
            {
                // The exit code is set before rethrowing so the service control manager records a
                // failed start. The flush gives NLog up to five seconds to write the error first.
                ExitCode = 0x0428;
                Logger.Error($"Error in OnStart({startupDuration.Elapsed}): {ex}");
                LogManager.Flush(TimeSpan.FromSeconds(5));

                throw;
            }
        }

        /// <summary>
        /// Start and stop both walk this fixed order: the runtime first, then PendingUpdateMonitor.
        /// Each call resolves the modules from the container again.
        /// </summary>
        private IEnumerable<IServiceLifecycle> GetServiceModules()
        {
            yield return m_Container.Resolve<IGarmeVanServiceRuntime>() as IServiceLifecycle;
            yield return m_Container.Resolve<PendingUpdateMonitor>();
        }

        /// <summary>
        /// The ponger is disposed first so that components going offline are not reported as ping
        /// timeouts. Modules are stopped before the message server, and specialized blocking is
        /// always switched off at the end.
        /// </summary>
        protected override void OnStop()
        {
            Logger.Info(ServiceName + " is stopping.");

            // Prevent Pinger errors and shutdown pinger
            Ponger.Current.Dispose();

            foreach (var module in GetServiceModules())
            {
                module.OnServiceStopping();
            }

            m_MessageServer.Stop();

            Logger.Info("MessageServers stopped");
            ExitSpecializedMode();

            Logger.Info(ServiceName + " stopped.");

            TryWriteEventLogEntry("Service stopped.", EventLogEntryType.Information);
        }

        protected override void OnPause()
        {
            base.OnPause();

            TryWriteEventLogEntry("Service paused.", EventLogEntryType.Information);
        }

        protected override void OnContinue()
        {
            base.OnContinue();

            TryWriteEventLogEntry("Service continued.", EventLogEntryType.Information);
        }

        protected override void OnCustomCommand(int command)
        {
            // This method is only being called if GarmeVanServicePlus is trying to ping us as part of the watchdog
            if (command == 128 && m_PongDelegate != null)
            {
                // The delegate is cleared after one call, so a repeated command 128 without a new
                // ping does nothing.
                m_PongDelegate.Invoke();
                m_PongDelegate = null;
            }

            base.OnCustomCommand(command);
        }

        /// <summary>
        /// Suspend marks both the self pinger and the runtime's pinger as suspended, so sleep time
        /// does not count toward a ping timeout. Any of the three resume statuses clears that flag,
        /// and every other status passes through unchanged.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            switch (powerStatus)
            {
                case PowerBroadcastStatus.Suspend:
                    // System/Computer goes to sleep or hibernation
                    if (Ponger.Current.SelfPinger != null)
                        Ponger.Current.SelfPinger.IsSuspended = true;

                    m_ServiceRuntime.SetPingerSuspended(true);
                    break;

                case PowerBroadcastStatus.ResumeCritical:
                case PowerBroadcastStatus.ResumeSuspend:
                case PowerBroadcastStatus.ResumeAutomatic:
                    // System/Computer resumed
                    if (Ponger.Current.SelfPinger != null)
                        Ponger.Current.SelfPinger.IsSuspended = false;

                    m_ServiceRuntime.SetPingerSuspended(false);
                    break;
            }

            return base.OnPowerEvent(powerStatus);
        }

        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            base.OnSessionChange(changeDescription);

            SessionInfo sessionInfo;
            // On logon the session info is built fresh with FillSessionInfo. For every other
            // reason the existing entry is looked up.
            if (changeDescription.Reason == SessionChangeReason.SessionLogon)
                sessionInfo = m_UserSessionManager.FillSessionInfo((uint)changeDescription.SessionId);
            else
                sessionInfo = m_UserSessionManager.GetSessionInfo((uint)changeDescription.SessionId);

            if (sessionInfo == null)
                Logger.Info($"SessionChanged: {changeDescription.Reason}, SessionID={changeDescription.SessionId}");
            else
                Logger.Info($"SessionChanged: {changeDescription.Reason}, {sessionInfo}");

            // The cached entry is removed only after it has been read and logged, so
            // ChangeSessionState still receives the user of the session that is logging off.
            if (changeDescription.Reason == SessionChangeReason.SessionLogoff)
                m_UserSessionManager.RemoveSessionUserInfo((uint)changeDescription.SessionId);

            // Sessions with no known user skip the kiosk handling entirely.
            if (sessionInfo?.UserInfo != null)
                ChangeSessionState(changeDescription, sessionInfo.UserInfo);
        }

        /// <summary>
        /// Resolves the message server and the activity reporter, chooses the RPC logging detail
        /// from the registry, and registers the RPC endpoints. Each endpoint is resolved from the
        /// container only on its first call, while the logger is registered as an existing
        /// instance.
        /// </summary>
        private void InitMessageServer()
        {
            m_MessageServer = m_Container.Resolve<MessageServer>();
            m_ActivityReporter = m_Container.Resolve<RemoteActivityReporter>();
            m_ActivityReporter.ExceptionOccurred += OnActivityReporterException;
            Logger.LogRPCSystem(m_MessageServer,
                RegistryAccess.ShouldLogRPC
                    ? (RPCLogFlags.ConnectionState |
                        RPCLogFlags.RPC_Outgoing_Notifications |
                        RPCLogFlags.Messages)
                    : RPCLogFlags.ConnectionState,
                logFaclitiy: "Service");

            m_MessageServer.ClientNotAuthorized += (server, client, authorizator) =>
                Logger.Error(
                    "Client " + client.GetClientConnectionInfo() + " is not authorized to connect.");

            var messageHandler = m_Container.Resolve<IMessageHandler>();
            if (RegistryAccess.ShouldLogRPC)
            {
                messageHandler.Error += (e, method, id) =>
                {
                    // A line break is added only when there is a stack trace, so errors without
                    // one stay on a single log line.
                    var stackTrace = e.ToException().StackTrace;
                    if (!string.IsNullOrEmpty(stackTrace))
                        stackTrace = "\r\n" + stackTrace;

                    Logger.Error(
                        string.IsNullOrEmpty(id)
                            ? $"[RPC] Error: [{(JsonRPC.Messages.Client.Error.ErrorCode)e.Code}] {e.Message}{stackTrace}"
                            : $"[RPC] Error (RPC-ID: {id}): [{(JsonRPC.Messages.Client.Error.ErrorCode)e.Code}] {e.Message}{stackTrace}",
                        "Service");
                };
            }

            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceApplicationEntry>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IFileSystem>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceKeyboardDriver>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceLan>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceWifi>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceMiniDump>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServicePrinters>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceRuntime>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceSecureData>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceSystem>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceUsers>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceProcesses>());
            messageHandler.RegisterLazyInstance(() => m_Container.Resolve<IGarmeVanServiceStartup>());
            messageHandler.RegisterInstance(Logger);
        }

        private void OnActivityReporterException(Exception ex)
        {
            ((GarmeVanServiceLogger)Logger).WriteToNLog(LogEntry.ShouldNotHappen(ex.ToString(), "Service"));
        }

        /// <summary>
        /// Every *.load file in the entry assembly's directory, top level only, goes to the
        /// allowed-executables authorizer. It is registered under ClientAuthorizatorKey, so the
        /// message server can be resolved with it afterwards.
        /// </summary>
        private void SetEnvironmentForJsonRPC()
        {
            var whitelistedDLLs =
                Directory.EnumerateFiles(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "*.load",
                    SearchOption.TopDirectoryOnly).ToArray();

            m_Container.RegisterInstance<IClientConnectionAuthorizator>(
                new AllowedExecutablesClientConnectionAuthorizator(whitelistedDLLs), serviceKey: ClientAuthorizatorKey);
        }

        /// <summary>
        /// Creates the event log source and performance counter category if needed, then starts an
        /// aggregator over the listed process names. Any failure is only logged, so the service
        /// keeps starting without an aggregator in the container.
        /// </summary>
        private void CreatePerformanceCounterAggregator()
        {
            try
            {
                if (!EventLog.SourceExists("GarmeVan Service"))
                    EventLog.CreateEventSource("GarmeVan Service", "Application");

                ProcessPerformanceCounterAggregator.CreatePerformanceCounterCategory("GarmeVan Service", false);

                var aggregator = new ProcessPerformanceCounterAggregator("GarmeVan Service",
                    new[]
                    {
                        "GarmeVan.Service",
                        "GarmeVan.Host",
                        "GarmeVan.Browser",
                        "GarmeVan.Watchdog",
                        "GarmeVan.SiteRemote",
                        "GarmeVan.Updater"
                    }, 10000);
                aggregator.Start();
                m_Container.RegisterInstance(aggregator);
            }
            catch (Exception ex)
            {
                Logger?.Error($"Creating the performance counter aggregator failed: {ex}", null);
            }
        }

        /// <summary>
        /// Acts only on kiosk sessions. Logoff stops keep-alive mode and then disables blocking.
        /// Lock only disables blocking. Logon or unlock enables blocking unless the run mode is
        /// Manual, in which case nothing happens. Any other reason, such as a remote connect,
        /// changes nothing.
        /// </summary>
        private void ChangeSessionState(SessionChangeDescription changeDescription, UserInfo userInfo)
        {
            bool isLock = changeDescription.Reason == SessionChangeReason.SessionLock;
            bool isUnlock = changeDescription.Reason == SessionChangeReason.SessionUnlock;
            bool isLogoff = changeDescription.Reason == SessionChangeReason.SessionLogoff;
            bool isLogon = changeDescription.Reason == SessionChangeReason.SessionLogon;
            bool isKioskSession = IsGarmeVanSession(changeDescription.SessionId, userInfo);
            bool isManualMode = m_ServiceRuntime.RunMode == GarmeVanRunMode.Manual;

            if (!isKioskSession)
                return;

            // The non-short-circuit | gives the same result as || here, because both operands are
            // plain bools.
            if (isLogoff | isLock)
            {
                if (isLogoff)
                {
                    Logger.Info($"{changeDescription.Reason}: kiosk user {userInfo} logged off, stopping keep alive mode.");
                    m_ServiceRuntime.StopKeepAliveMode();
                }
                else
                {
                    Logger.Info($"{changeDescription.Reason}: kiosk user {userInfo} locked the session.");
                }

                ExitSpecializedMode();
                return;
            }

            if ((isLogon | isUnlock) && !isManualMode)
            {
                Logger.Info($"{changeDescription.Reason}: kiosk user {userInfo} is active, enabling specialized blocking.");
                EnterSpecializedMode();
            }
        }

        /// <summary>
        /// Manual mode asks the runtime whether the application runs in that session, and treats an
        /// exception as false. GarmeVanUser mode compares the configured user name and domain
        /// case-insensitively, with a null domain counting as the machine name on either side. For
        /// example, credentials with a null domain match a user whose domain equals
        /// Environment.MachineName. AllUsers always matches, and any other mode never does.
        /// </summary>
        private bool IsGarmeVanSession(int sessionId, UserInfo userInfo)
        {
            var runMode = m_ServiceRuntime.RunMode;
            switch (runMode)
            {
                case GarmeVanRunMode.Manual:
                    try
                    {
                        return m_ServiceRuntime.IsGarmeVanRunning(sessionId);
                    }
                    catch (Exception ex)
                    {
                        Logger.ShouldNotHappen($"Checking the running state for run mode {runMode} failed: {ex}");
                        return false;
                    }

                case GarmeVanRunMode.GarmeVanUser:
                    var credentials = m_SystemProxy.GarmeVanUserCredentials;
                    if (credentials != null)
                    {
                        return credentials.UserName.Equals(userInfo.UserName, StringComparison.InvariantCultureIgnoreCase)
                               && (credentials.Domain ?? Environment.MachineName).Equals(
                                   userInfo.Domain ?? Environment.MachineName,
                                   StringComparison.InvariantCultureIgnoreCase);
                    }

                    Logger.ShouldNotHappen($"No user credentials available for run mode {runMode}.");
                    return false;

                case GarmeVanRunMode.AllUsers:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// The pingable component pings by sending custom command 128 to this same service through
        /// a ServiceController; OnCustomCommand answers with the stored pong. The self pinger runs
        /// every 60 seconds with a 60-second timeout. On a timeout it logs the pending components
        /// and calls Environment.FailFast, which ends the process at once without running OnStop.
        /// </summary>
        private void InstallPinger()
        {
            var service = new ServiceController(ServiceName);
            var ponger = Ponger.Current;
            ponger.AddPingableComponent("ServiceCustomCommand", pong =>
            {
                m_PongDelegate = pong;
                service.ExecuteCommand(128);
            });
            ponger.AddMessageServerAsPingable(m_MessageServer);
            ponger.PingTimeoutImminent += OnPingTimeoutImminent;

            Ponger.Current.StartSelfPinger(
                new PingBehaviorConfig { IntervalInSeconds = 60, PingTimeOutInSeconds = 60 },
                pinger =>
                {
                    var message = "Service self ping timed out, pending components: " +
                                  string.Join(", ", ponger.PendingPingableComponents.Select(component => component.Description));
                    Logger.Error(message);
                    Environment.FailFast(message);
                }).PongReceived += OnSelfPongReceived;
        }

        /// <summary>
        /// Keeps the last ten timestamps plus the new one. For example, a file holding 15 lines is
        /// rewritten with 11: its last ten lines and the current UTC time in round-trip format. Any
        /// file error is swallowed so this bookkeeping cannot disturb the ping.
        /// </summary>
        private void OnSelfPongReceived(Pinger pinger)
        {
            try
            {
                var path = "ServicePong.log";
                var lines = (File.Exists(path)
                    ? File.ReadAllLines(path).Reverse().Take(10).Reverse()
                    : Array.Empty<string>()).ToList();
                lines.Add(DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture));
                File.WriteAllLines(path, lines);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Only a warning is logged here; the process is ended only by the self pinger's timeout
        /// callback.
        /// </summary>
        private void OnPingTimeoutImminent(PingableComponent[] components)
        {
            Logger.Warn("Ping timeout imminent for components: " +
                        string.Join(", ", components.Select(component => component.Description)));
        }

        /// <summary>
        /// A driver failure is logged with its message only and not rethrown, so session handling
        /// goes on.
        /// </summary>
        private void EnterSpecializedMode()
        {
            try
            {
                _keyboardDriver.EnableSpecializedBlocking();
            }
            catch (Exception ex)
            {
                Logger.Error("Enabling specialized blocking failed: " + ex.Message);
            }
        }

        /// <summary>
        /// Also called from OnStop, where a failure must not stop the rest of shutdown, so it is
        /// only logged.
        /// </summary>
        private void ExitSpecializedMode()
        {
            try
            {
                _keyboardDriver.DisableSpecializedBlocking();
            }
            catch (Exception ex)
            {
                Logger.Error("Disabling specialized blocking failed: " + ex.Message);
            }
        }

        /// <summary>
        /// The entry goes to ServiceBase.EventLog. The three critical exception types are rethrown,
        /// while any other failure is turned into a warning so that a start, stop, pause or
        /// continue does not fail because of event log problems.
        /// </summary>
        private void TryWriteEventLogEntry(string message, EventLogEntryType eventLogEntryType)
        {
            try
            {
                EventLog.WriteEntry(message, eventLogEntryType);
            }
            catch (StackOverflowException)
            {
                throw;
            }
            catch (OutOfMemoryException)
            {
                throw;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Logger.Warn($"Exception {ex} etc 1q e");
            }
        }

        /// <summary>
        /// The container is disposed only on explicit disposal, not from a finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_Container?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Goes through ServiceBase.Stop, which ends up in OnStop, instead of calling OnStop
        /// directly.
        /// </summary>
        void IService.Stop()
        {
            Stop();
        }

    }
}
