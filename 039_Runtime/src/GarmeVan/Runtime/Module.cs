using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Threading;
using DryIoc;
using JsonRPC;
using JsonRPC.Messages.Server;
using JsonRPC.Windows.NetPipes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NativeWin32;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.MiniDump;
using GarmeVan.Common.User;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Contracts.Debug;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.PathResolver;
using GarmeVan.Modules.Contracts.Prerequisites;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Modules.Localization;
using GarmeVan.Modules.Logger;
using GarmeVan.Modules.SiteRemote;
using GarmeVan.Runtime.Emergency;
using GarmeVan.SiteRemote;
using GarmeVan.Watchdog;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using RpcError = JsonRPC.Messages.Client.Error;

namespace GarmeVan.Runtime
{
    /// <summary>
    /// Runtime module.
    /// </summary>
    public sealed partial class Module : IDisposable
    {
        /// <summary>
        /// Virtual key code of the shift key
        /// </summary>
        private const int VirtualKeyShift = 0x10;

        /// <summary>
        /// DI Container
        /// </summary>
        private readonly Container container;

        /// <summary>
        /// MessageServer
        /// </summary>
        private readonly MessageServer messageServer;

        /// <summary>
        /// GarmeVan Configuration
        /// </summary>
        private GarmeVanConfig config;

        /// <summary>Message client for ServiceRuntime</summary>
        private MessageClient messageClientRuntimeService;

        /// <summary>
        /// Message client for ServiceFascade
        /// </summary>
        private MessageClient messageClientFascadeService;

        /// <summary>
        /// Runtime Dispatcher, use on STA actions only
        /// </summary>
        private Dispatcher dispatcherRuntime;

        /// <summary>Logger</summary>
        private ILogger logger;

        /// <summary>
        /// License watcher
        /// </summary>
        private LicenseWatcher licenseWatcher;

        /// <summary>
        /// Runtime Script
        /// </summary>
        private RuntimeScript runtimeScript;

        /// <summary>
        /// SiteRemote Job Handler
        /// </summary>
        private SiteRemoteJobHandler siteRemoteJobHandler;

        /// <summary>
        /// Creates a new instance of <see cref="GarmeVan.Runtime.Module"/>
        /// </summary>
        public Module()
        {
            container = new Container(rules => rules.WithoutThrowOnRegisteringDisposableTransient().WithCaptureContainerDisposeStackTrace());
            messageServer = NetPipeServer.MessageServer(Constants.RuntimeServerAddress);
            Scope.WaitForScopedServiceIsCreatedTimeoutTicks = uint.MaxValue;
        }

        /// <summary>
        /// Disposes the Runtime module
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (!EmergencyModeHelper.IsEmergencyMode)
                {
                    ControlLockdown(false);
                }

                siteRemoteJobHandler?.Dispose();
                licenseWatcher?.Dispose();

                try
                {
                    if (!container.IsDisposed)
                    {
                        container.Dispose();
                    }
                }
                catch (Exception)
                {
                    if (Debugger.IsAttached)
                    {
                        Debugger.Break();
                    }
                }
            }
            catch (Exception exception)
            {
                try
                {
                    logger.ShouldNotHappen($"Error during exit of runtime. {exception}", nameof(Module));
                }
                catch
                {
                }

                System.Environment.Exit(-3);
            }
        }

        /// <summary>
        /// Runs the Runtime Module
        /// </summary>
        /// <returns></returns>
        public async Task Run()
        {
            // Remove internal stack traces in production
            JsonRPC.ExceptionSerializers.RPCExceptionSerializer.RedactInternalStackTraces = !RegistryAccess.IsBeta;
            SetupPonger();
            PrepareServices();
            SetupMessageClients();
            SetupLogger();
            if (RegistryAccess.ShouldLogRPC)
                MessageHandler.GlobalError += LogRpcError;
            MessageHandler.GlobalRequestTakesTooLong += LogRequestTakesTooLong;
            ReportRuntimeIsRunning();

            logger.Verbose(nameof(SetupLocalization));
            SetupLocalization();

            logger.Verbose(nameof(ControlLockdown));
            ControlLockdown(true);

            logger.Verbose(nameof(ControlAccess));
            ControlAccess();
            LogStartupInfo();

            logger.Verbose(nameof(LoadConfig));
            bool success = LoadConfig();
            SetupMiniDump();
            if (success)
            {
                ((Localization)container.Resolve<ILocalization>()).ApplyGarmeVanConfiguration(config);
                container.Resolve<IPathResolver>();
            }

            var securitySettingsTask = UpdateSecuritySettings();
            logger.Verbose(nameof(ConnectToServerAndStartLicenseWatcher));
            await ConnectToServerAndStartLicenseWatcher();

            logger.Verbose(nameof(SetupLockdown));
            SetupLockdown();

            logger.Verbose(nameof(CreateRuntimeAndRunSafeStart));
            try
            {
                await CreateRuntimeAndRunSafeStart(securitySettingsTask);
            }
            catch (Exception e)
            {
                logger.ShouldNotHappen("Error during startup of runtime. " + e);
            }
        }

        /// <summary>
        /// Prepares GarmeVan to become operational
        /// </summary>
        public void PrepareServices()
        {
        }

        private void ReportRuntimeIsRunning()
        {
            if (messageClientRuntimeService.IsStarted)
            {
                var serviceRuntime = messageClientRuntimeService.GetProxy<IGarmeVanServiceRuntime>();
                serviceRuntime.CheckGarmeVanHasCrashedAbnormally();
                serviceRuntime.ReportRuntimeIsRunning();
            }

            logger.Verbose(nameof(ReportRuntimeIsRunning));
            if (EmergencyModeHelper.IsEmergencyMode)
            {
                logger.Log(LogLevel.Warn, string.Format("{0} started in emergency mode {1}.", GetVersionString(), EmergencyModeHelper.EmergencyMode), facility: nameof(Module), type: LogType.Startup);
                return;
            }

            logger.Log(LogLevel.Info, "Started " + GetVersionString() + ".", facility: nameof(Module), type: LogType.Startup);
        }

        private void LogStartupInfo()
        {
            if (!messageClientRuntimeService.IsStarted)
                return;

            StartupSettings startupSettings = messageClientRuntimeService.GetProxy<IGarmeVanServiceStartup>().CurrentStartupSettings;
            string shellReplacement = startupSettings.ShellReplacement.ToString();
            if (startupSettings.ShellReplacementForSkUserOnly)
                shellReplacement += " (kiosk user only)";

            string autoLogon = startupSettings.AutoLogon.ToString();
            if (startupSettings.AutoLogon)
            {
                var autoLogonUser = new UserInfo(startupSettings.AutoLogonCredentials.UserName, startupSettings.AutoLogonCredentials.Domain);
                if (autoLogonUser.IsLocalMachineDomain)
                    autoLogon += string.Format(" (local user {0})", autoLogonUser);
                else
                    autoLogon += string.Format(" (domain user {0})", autoLogonUser);
            }

            UserInfo currentUser = UserInfo.CurrentUser;
            if (currentUser.IsLocalMachineDomain)
                logger.Log(LogLevel.Debug, string.Format("Run mode: {0}, auto logon: {1}, shell replacement: {2}, local user: {3}", RegistryAccess.RunMode, autoLogon, shellReplacement, currentUser));
            else
                logger.Log(LogLevel.Debug, string.Format("Run mode: {0}, auto logon: {1}, shell replacement: {2}, domain user: {3}", RegistryAccess.RunMode, autoLogon, shellReplacement, currentUser));

            if (!RegistryAccess.IsUACEnabled)
                logger.Log(LogLevel.Warn, "User Account Control is disabled.");
        }

        private string GetVersionString()
        {
            Version version = Assembly.GetEntryAssembly().GetName().Version;
            DateTime buildDate = GetLinkerTimestamp();
            string configuration = Assembly.GetEntryAssembly().GetCustomAttributes<AssemblyConfigurationAttribute>().FirstOrDefault()?.Configuration ?? string.Empty;
            if (!string.IsNullOrEmpty(configuration) && !RegistryAccess.IsBeta && !configuration.Equals("Release", StringComparison.InvariantCultureIgnoreCase))
                configuration = string.Empty;
            else if (configuration == "Release")
                configuration += " build";
            else if (configuration.StartsWith("Debug"))
                configuration += " build (debugging)";
            else if (!string.IsNullOrEmpty(configuration))
                configuration += " build (custom)";

            var versionString = new StringBuilder("Runtime");
            if (RegistryAccess.IsBeta)
                versionString.Append(" (beta)");
            versionString.Append(string.Format(" {0}, built {1}", version, buildDate));
            if (!string.IsNullOrEmpty(configuration))
                versionString.Append(", " + configuration);
            return versionString.ToString();
        }

        private static DateTime GetLinkerTimestamp()
        {
            var buffer = new byte[2048];
            using (var stream = new FileStream(Assembly.GetEntryAssembly().Location, FileMode.Open, FileAccess.Read))
            {
                stream.Read(buffer, 0, 2048);
            }

            DateTime linkTime = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(BitConverter.ToInt32(buffer, BitConverter.ToInt32(buffer, 60) + 8));
            return linkTime.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(linkTime).Hours);
        }

        private void LogRpcError(RpcError error, string method, string source)
        {
            string stackTrace = error.ToException().StackTrace;
            if (!string.IsNullOrEmpty(stackTrace))
                stackTrace = "\n" + stackTrace;

            if (string.IsNullOrEmpty(method))
            {
                logger.Error(string.Format("RPC error {0}: {1}{2}", (RpcError.ErrorCode)error.Code, error.Message, stackTrace), "RPC");
                return;
            }

            logger.Error(string.Format("RPC error in {0}: {1}: {2}{3}", method, (RpcError.ErrorCode)error.Code, error.Message, stackTrace), "RPC");
        }

        private void LogRequestTakesTooLong(MethodCallRequest request)
        {
            JObject json = JObject.FromObject(request);
            logger.Warn(string.Format("Request takes too long: {0}", json), "RPC");
        }

        private async Task CreateRuntimeAndRunSafeStart(Task<UpdateSecuritySettingsResult> securitySettingsTask)
        {
            IRuntime runtime = await CreateRuntime();
            if (runtime == null)
                return;

            if (!await CheckSecuritySettingsResult(runtime, securitySettingsTask))
                return;

            ShowDebugWindowIfConfigured();
            await ShowFirstStartDialogAndExitOnFailure(runtime);
            await StartMediaShellAndReadyEvent(runtime);
        }

        private async Task<IRuntime> CreateRuntime()
        {
            IRuntime runtime = null;
            bool isExiting = await Task.Run(() =>
                {
                    runtime = container.Resolve<IRuntime>(); // creates it only (so far)
                    ((Runtime)runtime).HandleForcedCacheClear();

                    runtime.Started += SetupSiteRemoteAutomationJob;

                    // handle config null
                    if (this.config == null && (!EmergencyModeHelper.IsEmergencyMode))
                    {
                        runtime.Exit(new ExitSettings {Type = ExitType.RestartNow, Target = ExitTarget.MachineReboot, Reason = "Failed to load configuration", AsFailure = true});
                        return true;
                    }

                    return false;
                });

            if (isExiting)
                return null;

            if (EmergencyModeHelper.IsEmergencyMode)
            {
                StartEmergencyWindow();
                // Stops the messy logmessages.
                logger.CacheLogMessages = false;
                return null;
            }

            return runtime;
        }

        private void ShowDebugWindowIfConfigured()
        {
            Task.Run(() => DialogTimeout());
        }

        private static async Task<bool> CheckSecuritySettingsResult(IRuntime runtime, Task<UpdateSecuritySettingsResult> securitySettingsTask)
        {
            if (await securitySettingsTask == UpdateSecuritySettingsResult.RestartNeeded)
            {
                runtime.Exit(new ExitSettings {Type = ExitType.RestartNow, Target = ExitTarget.GarmeVan, Reason = "Security settings have been updated"});
                return false;
            }

            return true;
        }

        private async Task ShowFirstStartDialogAndExitOnFailure(IRuntime runtime)
        {
            if (runtime.IsBeta && User32Compatibility.GetAsyncKeyState(VirtualKeyShift) != 0)
                return;

            if (runtime.IsFirstRuntimeStart)
                await CheckPrerequisites();
            ShowSplashScreenIfNecessary();
        }

        private async Task StartMediaShellAndReadyEvent(IRuntime runtime)
        {
            if (await StartRuntimeScript())
            {
                runtime.ReportFinishedStartup();
                ((Runtime)runtime).HandleForcedCacheClear();
            }
        }

        private async Task ConnectToServerAndStartLicenseWatcher()
        {
            if (EmergencyModeHelper.EmergencyMode == EmergencyMode.LogonWindow)
                return;

            var statesService = container.Resolve<IStatesService>();
            using (WaitDialog.CreateDisposable(true, "Connecting to server..."))
            {
                int failedAttempts = 0;
                for (int attempt = 0; attempt < 15; ++attempt)
                {
                    try
                    {
                        await statesService.WhenConnectionToServerCompleted().ConfigureAwait(false);
                        break;
                    }
                    catch (Exception e)
                    {
                        if (!IsConnectionRefused(e))
                            failedAttempts++;

                        if (attempt == 14 || failedAttempts == 3)
                        {
                            logger.Error(string.Format("Connection to server could not be established: {0}", e));
                            break;
                        }

                        await Task.Delay(1000).ConfigureAwait(false);
                    }
                }
            }

            licenseWatcher = container.New<LicenseWatcher>();
            if (RegistryAccess.IsBeta)
            {
                licenseWatcher.LogGenerated += LogFromLicenseWatcher;
            }

            licenseWatcher.Start();
        }

        private void LogFromLicenseWatcher(LogEntry logEntry)
        {
            logger.Log(logEntry.Level, logEntry.Text, facility: logEntry.Facility, type: logEntry.Type,
                parameters: logEntry.Parameters, dateTimeUTC: logEntry.TimeUTC);
        }

        private static bool IsConnectionRefused(Exception e)
        {
            if (!(e is HttpRequestException))
                return false;

            for (var inner = e.InnerException; inner != null; inner = inner.InnerException)
                if (inner is SocketException socketEx && socketEx.SocketErrorCode == SocketError.ConnectionRefused)
                    return true;

            return false;
        }

        private Task<UpdateSecuritySettingsResult> UpdateSecuritySettings()
        {
            logger.Verbose($"Calling {nameof(UpdateSecuritySettings)}");
            SecurityPatcherUpdater SPU = new SecurityPatcherUpdater(container, logger);
            var task = SPU.UpdateSecuritySettingsAsync();
            return task;
        }

        private Task CheckPrerequisites()
        {
            if (!container.Resolve<IPrerequisites>().HasUnfullfilledPrerequisites)
                return Task.CompletedTask;

            return container.Resolve<IDialogs>().CreatePrerequisitesDialog().Show();
        }

        private void ShowSplashScreenIfNecessary()
        {
            if (config?.Ui?.ShowSplashScreen == false)
                return;

            container.Resolve<IDialogs>().ShowSplashScreen();
        }

        private void SetupMessageClients()
        {
            //Setup MessageClient for Runtime Service
            messageClientRuntimeService = container.Resolve<MessageClient>(Constants.RuntimeClientAddress, IfUnresolved.ReturnDefaultIfNotRegistered);

            if (messageClientRuntimeService == null)
            {
                messageClientRuntimeService = new PingableMessageClient(Constants.RuntimeClientAddress, Constants.RuntimeServiceAddress);
                container.RegisterInstance(messageClientRuntimeService, serviceKey: Constants.RuntimeClientAddress);
            }

            //Setup MessageClient for Fascade Service
            messageClientFascadeService = container.Resolve<MessageClient>(Constants.RuntimeClientAddressService, IfUnresolved.ReturnDefaultIfNotRegistered);

            if (messageClientFascadeService == null)
            {
                messageClientFascadeService = new PingableMessageClient(Constants.RuntimeClientAddressService, Constants.RuntimeServiceAddress);
                container.RegisterInstance(messageClientFascadeService, serviceKey: Constants.RuntimeClientAddressService);
            }

            messageClientRuntimeService.Start(timeoutInMs: 10000, throwExceptionIfAlreadyStarted: false);

            if (!messageClientRuntimeService.IsStarted)
                return;

            messageClientFascadeService.Start(timeoutInMs: 10000, throwExceptionIfAlreadyStarted: false);
        }

        private void SetupLogger()
        {
            logger = new Logger(messageClientRuntimeService) { CacheLogMessages = true };
            messageServer.Handler.RegisterInstance(logger);

            logger.LogRPCSystem(messageServer, RegistryAccess.ShouldLogRPC ? RPCLogFlags.All : RPCLogFlags.RpcCalls, "RPC");

            messageServer.ClientNotAuthorized += HandleNotAuthorizedClientConnection;
        }

        private void HandleNotAuthorizedClientConnection(MessageServer server, ClientConnection clientConnection, IClientConnectionAuthorizator authorizator)
        {
            logger.Error($"Client connection is not authorized: {clientConnection.GetClientConnectionInfo()}", nameof(Module));
        }

        private void SetupPonger()
        {
            Ponger.Current.PingTimeoutImminent += PingTimeoutImminent;
            Ponger.Current.PingerNotReachable += PingerNotReachable;
            Ponger.Current.Start(nameof(Runtime), true);
            dispatcherRuntime = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            Ponger.Current.AddPingableDispatcher(dispatcherRuntime, "RuntimeDispatcher");
        }

        private void PingerNotReachable(bool reported)
        {
            if (!reported)
            {
                logger?.Warn("Pinger exited.");
                return;
            }
            logger?.Error("Pinger exited unexpectedly!");
        }

        private void PingTimeoutImminent(PingableComponent[] unpingableComponents)
        {
            if (logger == null)
                return;
            logger.Warn($"One or more components of GarmeVan Runtime are not pingable: {string.Join("\n", unpingableComponents.Select(c => c.Description))}");
        }

        private void SetupLockdown()
        {
            messageServer.Handler.RegisterInstance(container.Resolve<IRuntime>());
            messageServer.Handler.RegisterInstance(container.Resolve<ILockdown>());

            ILocalization localization = container.Resolve<ILocalization>();
            if (this.config != null)
            {
                try
                {
                    localization.AvailableLanguages = this.config.Ui.Language.AvailableLanguages;
                    string language = this.config.Ui.Language.DefaultLanguage;
                    localization.FallbackLanguage = language;
                    localization.CurrentLanguage = language;
                }
                catch
                {
                    logger.ShouldNotHappen($"Configured available languages are invalid.");
                    throw;
                }
            }
            messageServer.Handler.RegisterInstance(localization);

            Ponger.Current.AddMessageServerAsPingable(messageServer);
            messageServer.Start();
        }

        private bool LoadConfig()
        {
            // Dont show monolithic config dialog in Emergency Mode
            if (EmergencyModeHelper.EmergencyMode == EmergencyMode.LogonWindow || EmergencyModeHelper.EmergencyMode == EmergencyMode.EditInitialization)
                return false;

            try
            {
                var environment = container.Resolve<IEnvironment>();
                var serviceRuntimePath = environment.Expand(Constants.ServicePath);
                var runtimePath = environment.Expand(Constants.RuntimePath);

                // Load configuration from service, or standalone
                var configWithMetaData = ConfigLoader.LoadConfig(serviceRuntimePath, runtimePath, messageClientRuntimeService, messageClientFascadeService);
                configWithMetaData.ReportLoadProblems(logger, nameof(Module));
                if (configWithMetaData.LoadErrors.Length != 0)
                {
                    logger.ShouldNotHappen("Error loading configuration.");
                    return false;
                }

                config = configWithMetaData;
                container.RegisterInstance(configWithMetaData.Json, serviceKey: "original");
                container.RegisterInstance(config);
                container.RegisterInstance(configWithMetaData.ConfigurationDescription);
            }
            catch (JsonReaderException jex)
            {
                logger.ShouldNotHappen("Error while loading or saving config file." + jex.Message);
                config = null;
                return false;
            }
            catch (Exception e)
            {
                logger.ShouldNotHappen("Error while loading or saving config file." + e);
                config = null;
                return false;
            }

            return true;
        }

        private void SetupMiniDump()
        {
            IGarmeVanServiceMiniDump miniDump = null;
            if (messageClientRuntimeService.IsStarted)
                miniDump = messageClientRuntimeService.GetProxy<IGarmeVanServiceMiniDump>();
            bool create = config?.Debug?.CreateProcessDumpOnFailure == true ||
                RegistryAccess.IsBeta;
            MiniDumpHelper.HandleUnhandledApplicationExceptions(create, miniDump, LogMiniDumpMessage, MiniDumpHelper.WriteEventLogEntry);
        }

        private void LogMiniDumpMessage(string message)
        {
            logger?.Info("MiniDump: " + message);
        }

        private void ControlLockdown(bool enable = true)
        {
            if (EmergencyModeHelper.IsEmergencyMode)
                return;

            try
            {
                var serviceUsers = messageClientRuntimeService.GetProxy<IGarmeVanServiceUsers>();
                var environment = new Modules.Environment.Environment(new JsonSerializer());
                serviceUsers.ApplyOrRevokePatcher(
                    environment.Expand(Constants.ServicePath),
                    environment.Expand(Constants.RuntimePath),
                    enable);
            }
            catch (Exception e)
            {
                logger.Error("Error while controling Lockdown." + e, nameof(Module));
            }
        }

        private void SetupSiteRemoteAutomationJob()
        {
            siteRemoteJobHandler = new global::GarmeVan.Modules.SiteRemote.SiteRemoteJobHandler(container, logger);
        }

        private Task<bool> StartRuntimeScript()
        {
            var completionSource = new TaskCompletionSource<bool>();
            var syncRoot = new object();
            bool isFinished = false;
            PingableComponent pingComponent = Ponger.Current.AddPingableComponent(nameof(RuntimeScript), null);

            void Finish(bool result)
            {
                lock (syncRoot)
                {
                    if (isFinished)
                        return;

                    isFinished = true;
                    pingComponent.Dispose();
                    try
                    {
                        runtimeScript.RuntimeScriptDisposed -= OnRuntimeScriptDisposed;
                        runtimeScript.RuntimeScriptReady -= OnRuntimeScriptReady;
                    }
                    catch
                    {
                    }

                    completionSource.TrySetResult(result);
                }
            }

            void OnRuntimeScriptReady() => Finish(true);

            void OnRuntimeScriptDisposed() => Finish(false);

            lock (syncRoot)
            {
                runtimeScript = container.Resolve<RuntimeScript>();
                runtimeScript.RuntimeScriptReady += OnRuntimeScriptReady;
                runtimeScript.RuntimeScriptDisposed += OnRuntimeScriptDisposed;
                runtimeScript.Start(config);
            }

            return completionSource.Task;
        }

        /// <summary>
        /// Returns whether printing is disabled or does not show the printing dialog.
        /// </summary>
        /// <param name="resolveRequest">Request</param>
        /// <returns>true if default print settings are used, otherwise false</returns>
        private bool RequestResolver(Request resolveRequest)
        {
            bool defaultSettingsFlag = false;

            if (config != null)
            {
                defaultSettingsFlag = !config.Printing.Enabled || config.Printing.Behavior != PrintBehavior.ShowPrintingDialog;
            }

            return defaultSettingsFlag;
        }

        /// <summary>
        /// Resolves <typeparamref name="TInterface"/> from the DI container.
        /// </summary>
        /// <typeparam name="TInterface"></typeparam>
        /// <typeparam name="TImplementation"></typeparam>
        /// <returns>Instances implentation TImplementation as interface type TInterface</returns>
        private TInterface resolveAs<TInterface, TImplementation>() where TImplementation : TInterface
        {
            var result = container.Resolve<TInterface>();

            return result;
        }

        private void StartEmergencyWindow()
        {
            logger.Verbose("NewRuntimeService");
            var emergencyWindow = container.New<EmergencyWindow>();
            logger.Verbose(nameof(StartEmergencyWindow));
            emergencyWindow.Show();
        }

        private void DialogTimeout()
        {
            var debug = container.Resolve<IDebug>();
            if (this.config?.Debug?.ShowDebugWindow == true || this.config?.Debug?.ShowAdvancedOptionsInDebugWindow == true)
            {
                debug.IsDebugWindowVisible = true;
            }
        }
    }
}
