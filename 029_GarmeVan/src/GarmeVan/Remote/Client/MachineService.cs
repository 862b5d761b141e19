/*
 * Runs one Machine inside a .NET generic host and lets it share a global service table and a
 * scheduler. StartAsync subscribes to the static Machine registration events and then calls
 * OnStartAsync. That step configures NLog, starts the scheduler and starts each machine with the
 * loader XML. It also schedules periodic IPv6 publishing and logon detection, and launches a
 * session monitor. Windows session, power and shutdown notifications are turned into broker events
 * and user or system events on each machine. _activeSessionUsers, used under its own lock, records
 * which user each session was last reported with. StopAsync undoes the start in reverse.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Security.Principal;
using System.Xml;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using NLog;
using NLog.Config;
using NLog.Targets;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common;
using Dralevio.Common.Components;
using Dralevio.Common.Diagnostics;
using Dralevio.Common.LogMessages;
using Dralevio.Common.TerminalServices;
using Dralevio.Framework.Diagnostic;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Watchdog;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using System.Collections.Generic;
using ILogger = Dralevio.Framework.Diagnostic.ILogger;
using LoggerFactory = Dralevio.Framework.Diagnostic.LoggerFactory;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;
using LogManager = NLog.LogManager;

namespace GarmeVan.Remote.Client
{
    /// <summary>
    /// Also acts as an IServiceLocator, forwarding every lookup to the first machine, so the
    /// FindThrow/TryFind calls made on this instance resolve through that machine.
    /// </summary>
    internal sealed class MachineService : IHostedService, IMachineService, IService, IServiceLocator
    {
        #region Private fields

        protected readonly ILogger Log;
        private bool _running;
        /// <summary>
        /// NLog layout for the Windows event log target: timestamp with four fractional digits,
        /// level and message, then a line with the logging call's stack trace and a line with
        /// exception type, message and stack trace joined by commas.
        /// </summary>
        private const string EventLogLayout = "${date:format=yyyy'-'MM'-'dd HH'\\:'mm'\\:'ss'.'ffff} ${level} ${message}" +
                                              "${newline}Logging position: ${stacktrace}" +
                                              "${newline}Exception: ${exception:format=Type,Message,StackTrace:separator=,}";

        private readonly MachineServiceOptions _options;
        /// <summary>
        /// Awaited after each machine is started; it is always zero here, so machines start back to
        /// back.
        /// </summary>
        private readonly TimeSpan _startDelay;
        private readonly IGlobalServiceTable _globalServiceTable;
        private readonly k_Scheduler _scheduler;

        /// <summary>
        /// Handles kept so StopServiceProcAsync and DetectUserLogin can remove these periodic
        /// events from the scheduler again.
        /// </summary>
        private ISchedulerEvent _checkMachineInfoEvent;
        private ISchedulerEvent _detectUserLoginEvent;

        /// <summary>
        /// Makes an IPv6 failure get logged only once; a successful PrepareMachineInfo run resets
        /// it so the next failure is reported again.
        /// </summary>
        private bool _loggedIPv6GettingFailed;
        /// <summary>
        /// Maps session id to the user name last reported as logged on in that session. The
        /// dictionary is also the lock object that guards every read and write of it.
        /// </summary>
        private readonly Dictionary<Int32, String> _activeSessionUsers;

        /// <summary>
        /// Set by OnShutdown and cleared on each start; while true, session and power notifications
        /// are ignored.
        /// </summary>
        internal bool WindowsIsShuttingDown { get; private set; }
        /// <summary>
        /// Set at the start of every stop and cleared on start; the session monitor reads it live
        /// through a delegate.
        /// </summary>
        internal bool IsShuttingDown { get; private set; }

        private SessionMonitor _sessionMonitor;
        /// <summary>
        /// The first entry backs the Machine property, so this list must not be empty after
        /// construction.
        /// </summary>
        private readonly List<Machine> machines;

        #endregion

        #region Constructor

        public MachineService(IOptions<MachineServiceOptions> options)
        {
            Log = LoggerFactory.Default.Create("Service");

            _options = options.Value;
            _startDelay = TimeSpan.Zero;

            const Int32 machineCount = 1;
            const Int32 firstMachineNumber = 1; // For future usage only

            const String companyAppDataFolder = "";
            const String productName = "";

            // Copied into the public properties, which NLogConfigurationReloadedHandler reads;
            // changing them later only takes effect on the next start or NLog configuration
            // reload.
            ConsoleLogging = _options.ConsoleLogging;
            ConsoleLogLevel = _options.ConsoleLogLevel;

            this.machines = new List<Machine>(machineCount);

            // One table shared by every machine, so the scheduler, this service and the DB factory
            // creator registered below are visible to all of them.
            this._globalServiceTable = new k_GlobalServiceTable();

            this._scheduler = new k_Scheduler();
            // Exceptions thrown inside scheduled callbacks such as PrepareMachineInfo or
            // DetectUserLogin surface here and are logged.
            this._scheduler.EventException += OnSchedulerEventException;
            this._globalServiceTable.Register<IScheduler>(this._scheduler);
            this._globalServiceTable.Register<IService>(this);
            this._globalServiceTable.Register<IDbFactoryCreator>(new DbFactoryCreator());

            for (Int32 machineNumber = 0; machineNumber < machineCount; machineNumber++)
            {
                Dictionary<String, Object> appSettings = null;
                // Passed as a delegate, so the VNC DLL check happens when the Machine calls it
                // rather than once at construction.
                Func<Boolean> vncDllExists = () => VncDll.Exists;
                // For future usage only
                String machineAppDirectory = GetMachineAppDirectory(companyAppDataFolder, productName, firstMachineNumber + machineNumber);

                // Each machine gets its own logger factory but shares the global service table.
                this.machines.Add(new Machine(new LoggerFactory(appSettings), this._globalServiceTable, machineAppDirectory, vncDllExists));
            }

            _activeSessionUsers = new Dictionary<Int32, String>(10);
        }

        #endregion

        #region Public properties

        public Boolean ConsoleLogging { get; set; }

        public LogLevel ConsoleLogLevel { get; set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Repeated calls are no-ops while running. The static Machine events are hooked before the
        /// start so that a registration raised during start is handled.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            if (_running)
            {
                return Task.CompletedTask;
            }

            _running = true;
            Machine.Registered += OnMachineRegistered;
            Machine.Unregistered += OnMachineUnregistered;

            return OnStartAsync(cancellationToken);
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            if (!_running)
            {
                return;
            }

            try
            {
                Task action = OnStopAsync(cancellationToken);
                // Waits for the stop to finish or for the token to be cancelled, whichever comes
                // first. WhenAny does not rethrow, so neither a failed stop nor the cancellation
                // propagates here. On cancellation the method can return while OnStopAsync is
                // still running.
                await Task.WhenAny(action, Task.Delay(-1, cancellationToken));
            }
            finally
            {
                // Cleared even if waiting fails, so a later StartAsync runs again.
                _running = false;
            }

            Machine.Registered -= OnMachineRegistered;
            Machine.Unregistered -= OnMachineUnregistered;
        }

        /// <summary>
        /// Bypasses the _running check and keeps the static event subscriptions, calling the stop
        /// and start procedures directly.
        /// </summary>
        public async Task RestartAsync()
        {
            await OnStopAsync(CancellationToken.None);
            await OnStartAsync(CancellationToken.None);
        }

        public Task StartAsync() => StartAsync(CancellationToken.None);

        public Task StopAsync() => StopAsync(CancellationToken.None);

        /// <summary>
        /// Ignored while the service is stopped or for an out-of-range id (only id 0 exists here).
        /// The configuration is re-read on each call. Machine.Start runs synchronously, so the
        /// returned task is already complete.
        /// </summary>
        public Task StartMachineAsync(Int32 id)
        {
            if (!_running)
            {
                return Task.CompletedTask;
            }

            if (id < 0 || id >= this.machines.Count)
            {
                return Task.CompletedTask;
            }

            XmlDocument xmlDocument = ReadConfiguration();
            this.machines[id].Start(xmlDocument, CreateMachineDirectories);

            return Task.CompletedTask;
        }

        public Task StopMachineAsync(Int32 id)
        {
            if (!_running)
            {
                return Task.CompletedTask;
            }

            if (id < 0 || id >= this.machines.Count)
            {
                return Task.CompletedTask;
            }

            // Passes false where the full service stop passes WindowsIsShuttingDown.
            return this.machines[id].StopAsync(false);
        }

        #endregion

        #region BackgroundService Members

        private async Task OnStartAsync(CancellationToken cancellationToken)
        {
            // Logging is configured first so the start messages below reach the console and event
            // log targets.
            ConfigureLogLogger();

            Log.Info("service starting...");

            try
            {
                await StartServiceProcAsync(cancellationToken);
            }
            catch (Exception eX)
            {
                // Logged and rethrown so the host sees the start failure.
                Log.Error("Failed to start Service. Exception: {0}", eX.Message);
                throw;
            }

            Log.Info("Service successfully started.");
        }

        private async Task OnStopAsync(CancellationToken cancellationToken)
        {
            Log.Info("Service stopping...");
            await StopServiceProcAsync(cancellationToken);
            Log.Info("Service stopped");
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Resets both shutdown flags, which matters after OnShutdown or a previous stop. It sets
        /// the working directory to the application base so relative paths resolve next to the
        /// executable. The scheduler must run before the periodic events are added.
        /// </summary>
        private async Task StartServiceProcAsync(CancellationToken cancellationToken)
        {
            WindowsIsShuttingDown = false;
            IsShuttingDown = false;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;

            this._scheduler.Start();
            XmlDocument xmlDocument = ReadConfiguration();

            foreach (Machine machine in this.machines)
            {
                // Checked before every machine so a cancelled start stops between machines rather
                // than in the middle of one.
                cancellationToken.ThrowIfCancellationRequested();
                machine.Start(xmlDocument, CreateMachineDirectories);
                await Task.Delay(this._startDelay, cancellationToken);
            }

            IProductEnvironmentDescription productEnvironmentDescription = Machine.EnvironmentDescription;

            // First IPv6 check one minute after start, then every two minutes; the callback gets
            // no state.
            this._checkMachineInfoEvent = this._scheduler.AddPeriodicEvent(PrepareMachineInfo, null, DateTime.UtcNow.AddMinutes(1), TimeSpan.FromMinutes(2));

            lock (this._activeSessionUsers)
            {
                // Emptied so the first DetectUserLogin run reports every active session as a fresh
                // logon.
                this._activeSessionUsers.Clear();
            }
            // The start time is passed as state and defines DetectUserLogin's 120-second window.
            // Runs begin after 3 seconds and repeat every 5 seconds, so at most about 24 runs fall
            // inside the window.
            this._detectUserLoginEvent = this._scheduler.AddPeriodicEvent(DetectUserLogin, DateTime.UtcNow, DateTime.UtcNow.AddSeconds(3), TimeSpan.FromSeconds(5));

            // Monitor arguments come from the first machine's VNC settings.
            this._sessionMonitor = CreateAndStartSessionMonitor(Machine.BuildVncSettingsArgumentString());
            k_SystemEvents.StartMonitoring(TimeSpan.FromSeconds(10));
            Log.Debug("k_SystemEvents.StartMonitoring...");
        }

        private SessionMonitor CreateAndStartSessionMonitor(String arguments)
        {
            // Blackboard manager, watchdog and process helper are required and throw if missing;
            // the maintenance screen manager is optional.
            String monitorFullPath = SiteRemoteClientTools.GetSessionMonitorFullPath();
            IBlackboardManager blackBoardManager = this.FindThrow<IBlackboardManager>();
            IWatchdog watchdog = this.FindThrow<IWatchdog>();
            IProcessHelper processHelper = this.FindThrow<IProcessHelper>();

            this.TryFind<IMaintenanceScreenManager>(out IMaintenanceScreenManager maintenanceScreenManager);

            var monitor = new SessionMonitor(LoggerFactory.Default, monitorFullPath, watchdog, blackBoardManager, maintenanceScreenManager, processHelper);
            // The flags are passed as delegates, so the monitor sees later changes to
            // IsShuttingDown and WindowsIsShuttingDown.
            monitor.ActivateSessionMonitor(arguments, new k_ServiceIsNotShuttingDown(() => IsShuttingDown, () => WindowsIsShuttingDown));
            return monitor;
        }

        protected async Task StopServiceProcAsync(CancellationToken cancellationToken)
        {
            // Set before anything else so the session monitor already sees the shutdown while
            // machines are stopping.
            IsShuttingDown = true;

            Log.Info(WindowsIsShuttingDown ? "Shutting service down ..." : "Stopping service...");

            k_SystemEvents.StopMonitoring(TimeSpan.Zero);
            Log.Debug("k_SystemEvents.StopMonitoring...");

            // An exception here ends the loop, so later machines miss ServiceStopped, but the
            // shutdown still continues.
            try
            {
                foreach (Machine machine in this.machines)
                {
                    IEventBroker eventBroker = machine.GetEventBroker();
                    eventBroker.FireEvent("ServiceStopped", this, null);
                }
                Log.Debug("mk_EventBroker.FireEvent...");
            }
            catch (Exception eX)
            {
                Log.Info(eX, $"mk_EventBroker.FireEvent failed:{eX.Message}");
            }

            // All machines stop concurrently, each told whether Windows itself is shutting down.
            var tasks = machines.Select(it => it.StopAsync(WindowsIsShuttingDown)).ToArray();
            await Task.WhenAll(tasks);

            Log.Debug("LogMessage(e_LogMessageType.RemoteClientShutdown, e_LogLevel.Notification, Shutdown, null)...");
            this._sessionMonitor?.DeactivateSessionMonitor();

            if (this._scheduler != null)
            {
                this._scheduler.RemoveEvent(this._checkMachineInfoEvent);
                this._checkMachineInfoEvent = null;
                // May already be null because DetectUserLogin removes its own event once a session
                // is known or its window has passed.
                if (this._detectUserLoginEvent != null)
                {
                    this._scheduler.RemoveEvent(this._detectUserLoginEvent);
                }
                this._detectUserLoginEvent = null;

                this._scheduler.EventException -= OnSchedulerEventException;
                this._scheduler.Stop();
            }

            this._sessionMonitor = null;
        }

        /// <summary>
        /// Runs once per shutdown. It sends a synthetic logoff for each known session and only then
        /// sets WindowsIsShuttingDown; the reverse order would make OnSessionChange return early
        /// and no logoff would be sent. Keys are copied with ToArray because each logoff removes
        /// its entry from the dictionary.
        /// </summary>
        public void OnShutdown()
        {
            if (WindowsIsShuttingDown)
            {
                return;
            }

            lock (this._activeSessionUsers)
            {
                foreach (Int32 sessionId in this._activeSessionUsers.Keys.ToArray())
                {
                    OnSessionChange(sessionId, SessionChangeReason.SessionLogoff, false);
                }
            }

            WindowsIsShuttingDown = true;
        }

        public void OnPowerEvent(e_SystemActivityEvent powerEvent)
        {
            if (WindowsIsShuttingDown)
            {
                return;
            }

            // Each machine first gets a ServicePower broker event, then the power event through
            // SendSystemEvent.
            foreach (Machine machine in this.machines)
            {
                IEventBroker eventBroker = machine.GetEventBroker();
                eventBroker.FireEvent("ServicePower", this, new EventArgs<e_SystemActivityEvent>(powerEvent));
            }

            this.machines.ForEach(it => it.SendSystemEvent(String.Empty, powerEvent));
        }

        /// <summary>
        /// Public entry point that takes the lock. The private overload expects its caller to hold
        /// it already, as OnShutdown, DetectUserLogin and OnMachineRegistered do.
        /// </summary>
        public void OnSessionChange(SessionChangeDescription changeDescription)
        {
            lock (this._activeSessionUsers)
            {
                OnSessionChange(changeDescription.SessionId, changeDescription.Reason, true);
            }
        }

        /// <summary>
        /// Combines the live state of the terminal session with the recorded user to decide whether
        /// to report. It may synthesize a missing logon, drops duplicate logons and unmatched
        /// logoffs, and keeps _activeSessionUsers up to date. It then notifies every machine.
        /// Reasons other than logon, logoff, lock, unlock and console connect/disconnect are
        /// ignored.
        /// </summary>
        private void OnSessionChange(Int32 ai_SessionId, SessionChangeReason ae_Reason, Boolean ab_Received)
        {
            e_SystemActivityEvent le_Event;

            if (WindowsIsShuttingDown)
            {
                return;
            }

            var le_State = new k_TerminalSession(ai_SessionId);
            e_SessionConnectionState le_ConnectionState;
            try
            {
                le_ConnectionState = le_State.State;
            }
            catch
            {
                // If the session state cannot be read, for example because the session is already
                // gone, it is treated as Disconnected.
                le_ConnectionState = e_SessionConnectionState.Disconnected;
            }

            String ls_UserName = null;
            if (le_ConnectionState == e_SessionConnectionState.Active)
            {
                // A user name is only read for Active sessions; for all other states it stays
                // null.
                le_State.TryGetFullUserName(ref ls_UserName);
            }

            Boolean lb_UserSessionExists = (le_ConnectionState == e_SessionConnectionState.Active || le_ConnectionState == e_SessionConnectionState.Connected);

            // Example: session 2 is active for user U but unknown here, and a Lock arrives. The
            // recursive Logon call stores 2→U and reports a logon, and the lookup below then
            // returns U so the lock is reported with it.
            if (!this._activeSessionUsers.TryGetValue(ai_SessionId, out String ls_SessionUserName) &&
                lb_UserSessionExists &&
                ae_Reason != SessionChangeReason.SessionLogon &&
                !String.IsNullOrEmpty(ls_UserName))
            {
                // We've missed the logon event, so resend it
                OnSessionChange(ai_SessionId, SessionChangeReason.SessionLogon, false);
                this._activeSessionUsers.TryGetValue(ai_SessionId, out ls_SessionUserName);
            }

            Log.Info($"Session change event {ae_Reason} for session {ai_SessionId} ({le_ConnectionState}), user '{ls_UserName ?? "<SYSTEM>"}{(ab_Received ? "' received" : "' generated")}");

            switch (ae_Reason)
            {
            case SessionChangeReason.SessionLogoff:
                // A logoff for a session never recorded is dropped, so no logoff is ever sent
                // without a matching logon.
                if (ls_SessionUserName == null)
                {
                    return;
                }

                le_Event = e_SystemActivityEvent.UserLogoff;
                break;
            case SessionChangeReason.SessionLogon:
                // Drops a repeated logon for the same user. It also drops a logon where both names
                // are null, meaning an unknown session with no readable user.
                if (ls_SessionUserName == ls_UserName)
                {
                    // Nichts tun falls es keinen Unterschied zur bekannten User-Sitzung gibt
                    return;
                }

                le_Event = e_SystemActivityEvent.UserLogon;
                break;
            case SessionChangeReason.SessionUnlock:
                le_Event = e_SystemActivityEvent.UserUnlock;
                break;
            case SessionChangeReason.SessionLock:
                le_Event = e_SystemActivityEvent.UserLock;
                break;
            case SessionChangeReason.ConsoleConnect:
                // Console connect and disconnect only restart or kill the monitor; they change no
                // map entry and send no user event.
                this._sessionMonitor?.StartSessionMonitor(null);
                return;
            case SessionChangeReason.ConsoleDisconnect:
                this._sessionMonitor?.KillSessionMonitor();
                return;
            default:
                return;
            }

            if (ls_UserName == null)
            {
                // For example, at logoff the session is usually no longer Active, so the recorded
                // name is used instead.
                ls_UserName = ls_SessionUserName;
            }

            if (ls_UserName == null)
            {
                // Nothing is sent when no user name is known from either source.
                return;
            }

            if (ae_Reason == SessionChangeReason.SessionLogoff)
            {
                this._activeSessionUsers.Remove(ai_SessionId);
            }
            else if (lb_UserSessionExists)
            {
                this._activeSessionUsers[ai_SessionId] = ls_UserName;
            }

            foreach (Machine machine in this.machines)
            {
                IEventBroker eventBroker = machine.GetEventBroker();
                // The reason is passed as its raw SessionChangeReason integer next to the user
                // name and session id.
                eventBroker.FireEvent("Session.UserEvent", this, new EventArgs<String, Int32, Int32>(ls_UserName, ai_SessionId, (Int32) ae_Reason));
            }

            this.machines.ForEach(it => it.SendUserEvent(ls_UserName, le_Event));
        }

        Object IServiceLocator.FindService(Type serviceType)
        {
            return this.Machine.FindService(serviceType);
        }

        #endregion

        #region Machine service

        /// <summary>
        /// First() throws on an empty list; the constructor always adds one machine.
        /// </summary>
        private Machine Machine => this.machines.First();

        #endregion

        #region Events

        /// <summary>
        /// Restarts the monitor with fresh VNC arguments taken from the first machine, whichever
        /// machine raised the event. It then clears the map and resends session information, so
        /// every active session is reported again as a logon. Separate try blocks keep a monitor
        /// failure from blocking the session resend.
        /// </summary>
        private void OnMachineRegistered(Machine machine, ServerInfo info)
        {
            try
            {
                this._sessionMonitor?.KillSessionMonitor();
                String arguments = Machine.BuildVncSettingsArgumentString();
                this._sessionMonitor?.StartSessionMonitor(arguments);
            }
            catch (Exception eX)
            {
                Log.Error(eX, "Exception starting SessionMonitor: {0}", eX.Message);
            }

            try
            {
                Log.Debug("OnMachineRegistered - update user terminal session information after a registration");
                lock (this._activeSessionUsers)
                {
                    this._activeSessionUsers.Clear();
                    SendCurrentSessionInfo();
                }
            }
            catch (Exception eX)
            {
                Log.Error(eX, "Exception sending User Session information: {0}", eX.Message);
            }
        }

        /// <summary>
        /// Only restarts the session monitor; the recorded sessions are left as they are.
        /// </summary>
        private void OnMachineUnregistered(Machine machine)
        {
            try
            {
                this._sessionMonitor?.KillSessionMonitor();
                String arguments = Machine.BuildVncSettingsArgumentString();
                this._sessionMonitor?.StartSessionMonitor(arguments);
            }
            catch (Exception eX)
            {
                Log.Error(eX, "Exception starting SessionMonitor: " + eX.Message);
            }
        }

        private void OnSchedulerEventException(IScheduler scheduler, ISchedulerEvent inEvent, Exception ex)
        {
            Log.Error(ex, "Exception in scheduler event: " + ex.Message);
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// productName is used as a format string with the machine number as {0}; for example
        /// "M{0}" with 1 gives "M1" under the company folder.
        /// </summary>
        private static String GetMachineAppDirectory(String companyAppDataFolder, String productName, Int32 machineNr)
        {
            if (companyAppDataFolder == null)
            {
                // Machine is running with default data
                return null;
            }

            return Path.Combine(companyAppDataFolder, String.Format(productName, machineNr));
        }

        private static XmlDocument ReadConfiguration()
        {
            // A file named after the assembly path plus ".loader.config", for example
            // X.dll.loader.config, overrides the embedded default. Malformed XML throws from Load
            // to the caller.
            String lsFilePath = typeof(MachineService).Assembly.Location + ".loader.config";
            return File.Exists(lsFilePath) ? ReadConfiguration(lsFilePath) : ReadConfigurationFromResource();
        }

        private static XmlDocument ReadConfiguration(String as_FilePath)
        {
            var lx_Document = new XmlDocument();
            lx_Document.Load(as_FilePath);

            return lx_Document;
        }

        private static XmlDocument ReadConfigurationFromResource()
        {
            // Default-Konfigurationsdocument laden
            using (StringReader lt_Reader = new StringReader(Properties.Resources.Loader_Config))
            {
                var lx_Document = new XmlDocument();
                lx_Document.Load(lt_Reader);

                return lx_Document;
            }
        }

        /// <summary>
        /// Passed to Machine.Start as a callback. The config directory gets full control for the
        /// current user and administrators, with the LocalSystem SID passed along.
        /// </summary>
        private static void CreateMachineDirectories(IProductEnvironmentDescription env)
        {
            var localSystemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            FileHelper.CreateDirectoryWithFullControlForCurrentUserAndAdministrators(env.ProductConfigDirectory, localSystemSid);

            if (!Directory.Exists(env.AppCommonDataDirectory))
            {
                Directory.CreateDirectory(env.AppCommonDataDirectory);
            }
        }

        /// <summary>
        /// Publishes the machine's IPv6 address to the blackboard. The address the machine reports
        /// is preferred. Otherwise adapters are scanned for non-loopback IPv6 addresses, and the
        /// first Teredo address wins and ends the scan. Failing that, the first non-Teredo address
        /// on the earliest adapter is used.
        /// </summary>
        private void PrepareMachineInfo(Object a)
        {
            try
            {
                String ipv6Address = null;
                String teredoIpv6Address = null;

                if (Machine.TryGetClientIpV6Address(out IPAddress address))
                {
                    ipv6Address = address.ToString();
                }
                else
                {
                    NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                    foreach (NetworkInterface adapter in adapters)
                    {
                        IPAddress[] addresses = adapter.GetIPProperties().UnicastAddresses
                            .Select(unicastAddress => unicastAddress.Address)
                            .Where(ipAddress => !IPAddress.IsLoopback(ipAddress) && ipAddress.AddressFamily == AddressFamily.InterNetworkV6)
                            .ToArray();

                        if (String.IsNullOrEmpty(teredoIpv6Address))
                        {
                            IPAddress teredoAddress = addresses.FirstOrDefault(it => it.IsIPv6Teredo);
                            if (teredoAddress != null)
                            {
                                // Rebuilding from bytes gives an address with scope id 0, so the
                                // string has no "%scope" suffix.
                                teredoIpv6Address = new IPAddress(teredoAddress.GetAddressBytes()).ToString();
                                break;
                            }
                        }

                        if (String.IsNullOrEmpty(ipv6Address))
                        {
                            IPAddress normalAddress = addresses.FirstOrDefault(it => !it.IsIPv6Teredo);
                            if (normalAddress != null)
                            {
                                ipv6Address = new IPAddress(normalAddress.GetAddressBytes()).ToString();
                            }
                        }
                    }
                }

                if (teredoIpv6Address != null)
                {
                    // A Teredo address always replaces a normal one.
                    ipv6Address = teredoIpv6Address;
                }

                using (IBlackboard blackboard = this.FindThrow<IBlackboardManager>().Get(k_ClassPath<CtS.MachineInfo.IPv6Address>.FN))
                {
                    if (String.IsNullOrEmpty(ipv6Address))
                    {
                        blackboard.Remove(null);
                        // The stale entry is removed first; the exception then reaches the
                        // once-only failure logging below.
                        throw new Exception("Couldn't resolve IPv6 machine address");
                    }

                    // Rewrites the entry when it is missing, differs, or has under 30 days left.
                    // With the 90-day lifetime set here, an unchanged address is rewritten roughly
                    // every 60 days, not on each two-minute run.
                    if (!blackboard.TryGet<String>(null, out String value, out DateTime expDate) || value != ipv6Address || (expDate - DateTime.UtcNow).Ticks < TimeSpan.FromDays(30).Ticks)
                    {
                        Log.Info("Service: Setting '" + k_ClassPath<CtS.MachineInfo.IPv6Address>.FN + "' to " + ipv6Address + ".");
                        blackboard.Set(null, ipv6Address, TimeSpan.FromDays(3 * 30));
                    }
                }

                this._loggedIPv6GettingFailed = false;
            }
            catch (Exception eX)
            {
                if (!this._loggedIPv6GettingFailed)
                {
                    this._loggedIPv6GettingFailed = true;
                    Log.Info(eX, "Service: Getting machine IPv6 address failed.");
                    LogMessage(e_LogMessageType.TeredoIPv6GettingFailed, e_LogLevel.Critical, "Getting machine IPv6 address failed: " + eX.Message, null);
                }
            }
        }

        private void LogMessage(e_LogMessageType messageType, e_LogLevel level, String text, Dictionary<String, String> parameters)
        {
            // Currently it's only used for machine-independent information and so
            // we just need to broadcast it to all machines.
            this.machines.ForEach(it => it.LogMessage(messageType, level, text, parameters));
        }

        /// <summary>
        /// Asynchronous invokation after service start.
        /// Retrieved initial user logon information
        /// </summary>
        private void DetectUserLogin(Object ak_State)
        {
            // The state is the start time given when the event was scheduled.
            var ldt_Start = (DateTime) ak_State;

            // Example: started at T with no one logged on, runs at T+3, T+8 and so on keep
            // returning. If a user logs on at T+40, the run at T+43 records the session and the
            // event is removed. After T+120 the next run removes the event without checking.
            if (DateTime.UtcNow <= ldt_Start.AddSeconds(120))
            {
                lock (this._activeSessionUsers)
                {
                    try
                    {
                        SendCurrentSessionInfo();
                    }
                    catch (Exception eX)
                    {
                        Log.Warn(eX, "Failed to send current session information: {0}", eX.Message);
                    }

                    if (this._activeSessionUsers.Count == 0)
                    {
                        return;
                    }
                }
            }

            this._scheduler.RemoveEvent(this._detectUserLoginEvent);
            this._detectUserLoginEvent = null;
        }

        /// <summary>
        /// Reconciles recorded sessions with the live active ids and expects the caller to hold the
        /// _activeSessionUsers lock. Example: recorded {1,2} and active {2,3} give a logoff for 1
        /// and a logon for 3.
        /// </summary>
        private void SendCurrentSessionInfo()
        {
            // Alle aktive Sessions ermitteln
            IEnumerable<Int32> ltq_TerminalServicesActive = k_TerminalSession.GetActiveIds();
            Log.Debug("SendCurrentSessionInfo - Active terminal sessions: {0}. Known sessions: {1}", ltq_TerminalServicesActive.Count(), this._activeSessionUsers.Count);

            // Terminierte Sessions ermitteln und Ereignis senden
            IEnumerable<Int32> ltq_Remove = this._activeSessionUsers.Keys.Except(ltq_TerminalServicesActive);
            IEnumerable<Int32> ltq_Add = ltq_TerminalServicesActive.Except(this._activeSessionUsers.Keys);
            foreach (Int32 lu_RemovedSessionId in ltq_Remove)
            {
                OnSessionChange(lu_RemovedSessionId, SessionChangeReason.SessionLogoff, false);
            }

            foreach (Int32 lu_AddedSessionId in ltq_Add)
            {
                OnSessionChange(lu_AddedSessionId, SessionChangeReason.SessionLogon, false);
            }
        }

        private void ConfigureLogLogger()
        {
            // Applied once right away with null args, then again on every NLog configuration
            // change.
            NLogConfigurationReloadedHandler(this, null);
            LogManager.ConfigurationChanged += NLogConfigurationReloadedHandler;
        }

        private void NLogConfigurationReloadedHandler(Object sender, LoggingConfigurationChangedEventArgs args)
        {
            // args may be null if invoked directly and config is already available
            if (args != null && args.ActivatedConfiguration == null)
            {
                // Configuration not (yet) available
                Log.Error("NLog configuration is unavailable");
                return;
            }

            try
            {
                if (LogManager.Configuration == null)
                {
                    LogManager.Configuration = new LoggingConfiguration();
                }

                if (ConsoleLogging)
                {
                    // Only Trace keeps Trace; any other ConsoleLogLevel becomes Debug.
                    NLogHelper.ConfigureConsoleLogging(ConsoleLogLevel == LogLevel.Trace ? global::NLog.LogLevel.Trace : global::NLog.LogLevel.Debug);
                }

                ConfigureEventLogLogger();
                // Makes loggers that already exist pick up the console and event log targets added
                // above.
                LogManager.ReconfigExistingLoggers();

                Log.Info("NLog configuration (re)loaded.");
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Setting console and event log loggers after reloading NLog configuration threw an exception: {0}\n" +
                              "Loggers may not work.", ex.Message);
            }
        }

        private void ConfigureEventLogLogger()
        {
            LoggingConfiguration loggingConfiguration = LogManager.Configuration;
            if (loggingConfiguration == null)
            {
                LogManager.Configuration = loggingConfiguration = new LoggingConfiguration();
            }

            Target target = loggingConfiguration.FindTargetByName("EventLog");

            // The lookup by name keeps a reload from adding a second target and rule; the rule
            // sends Error and above from every logger to the Application event log.
            if (target == null)
            {
                target = new EventLogTarget
                             {
                                 Log = "Application",
                                 Source = "GarmeVan RemoteClient",
                                 Layout = EventLogLayout
                             };
                loggingConfiguration.AddTarget("EventLog", target);

                var rule = new LoggingRule("*", global::NLog.LogLevel.Error, target);
                loggingConfiguration.LoggingRules.Add(rule);
            }
        }
        #endregion
    }
}
