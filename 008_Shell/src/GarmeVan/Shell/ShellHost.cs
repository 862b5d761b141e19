/*
 * Starts the shell process. It connects over named pipes to the Service and ContentService message
 * servers, and it exposes its own pipe server, which only two executables in the entry assembly's
 * folder may use. Startup runs WaitingForServices.PrepareServices on a pool thread, and its
 * callback, InformConnectionStatus, sets readiness flags and completes TaskCompletionSources.
 * RunStartupSequenceAsync awaits those sources before it does the keep-alive setup, activates
 * security, runs autorun and creates the watchdog, and only then starts the RPC server. CanLog and
 * CanLoadConfig check the same flags, so a service call made before its service has been reported
 * is skipped without error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using DryIoc;
using JsonRPC;
using JsonRPC.Messages.Client;
using JsonRPC.Windows.NetPipes;
using JsonRPC.Windows.NetPipes.Authorization;
using Microsoft.Win32;
using Newtonsoft.Json;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.MiniDump;
using GarmeVan.Common.Module;
using GarmeVan.Common.Processes;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Environment;
using GarmeVan.Watchdog;
using Vanara.InteropServices;
using Vanara.PInvoke;

namespace GarmeVan.Shell
{
    /// <summary>
    /// Implements IShell. InitializeAsync registers this instance as the handler of
    /// rpcServerToShell, so authorized pipe clients can call its public members once the server is
    /// started.
    /// </summary>
    internal sealed class ShellHost : IShell, IDisposable
    {
        /// <summary>
        /// Holds the Security and WatchdogSupervisor instances created during startup. It is
        /// disposed in Dispose.
        /// </summary>
        private readonly Container container;
        /// <summary>
        /// One client to the Service message server. The logger, keyboard driver, runtime and
        /// system proxies all come from it, and CanLog starts it on first need.
        /// </summary>
        private readonly MessageClient clientToServiceLogger = NetPipeClient.MessageClient(
            NetPipeNames.BuildMessageNetPipeName(MessageServerNames.Service),
            NetPipeNames.LocalServer);
        /// <summary>
        /// Client to the ContentService server, used for config loading. CanLoadConfig starts it on
        /// first need.
        /// </summary>
        private readonly MessageClient clientToServiceConfigMain = NetPipeClient.MessageClient(
            NetPipeNames.BuildMessageNetPipeName(MessageServerNames.ContentService),
            NetPipeNames.LocalServer);
        /// <summary>
        /// The shell's own server, built without a handler, which InitializeAsync registers later.
        /// Connections are authorized only for garmevan.exe and SKWebViewDll.exe in the entry
        /// assembly's directory. It is started at the very end of RunStartupSequenceAsync.
        /// </summary>
        private readonly MessageServer rpcServerToShell = NetPipeServer.MessageServer(
            NetPipeNames.BuildMessageNetPipeName(MessageServerNames.Shell),
            (IMessageHandler)null,
            WellKnownPipeSecurities.Normal,
            new AllowedExecutablesClientConnectionAuthorizator(
                new[]
                {
                    Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "garmevan.exe"),
                    Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "SKWebViewDll.exe")
                },
                null));
        /// <summary>
        /// Completed with true when the main service is reported. Otherwise runMonitorGathering
        /// completes it with false, so the first await in RunStartupSequenceAsync cannot hang.
        /// </summary>
        private readonly TaskCompletionSource<bool> shellWindowHandleTCS = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed with true once both the main service and the content service have been
        /// reported, or with false when PrepareServices returns.
        /// </summary>
        private readonly TaskCompletionSource<bool> monitorListCreatedTCS = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed with true when the content service is reported, or with false after
        /// PrepareServices returns.
        /// </summary>
        private readonly TaskCompletionSource<bool> protectedDesktopIsReadyTCS = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed with true when the remote service is reported, or with false after
        /// PrepareServices returns.
        /// </summary>
        private readonly TaskCompletionSource<bool> vncIsReadyTCS = new TaskCompletionSource<bool>();
        /// <summary>
        /// Completed only by InformConnectionStatus, and only after all three services have been
        /// reported.
        /// </summary>
        private readonly TaskCompletionSource<bool> everythingIsReadyTCS = new TaskCompletionSource<bool>();
        private readonly IGarmeVanServiceLogger serviceLogger;
        private readonly IGarmeVanServiceKeyboardDriver serviceKeyboardDriver;
        private readonly IGarmeVanServiceRuntime serviceRuntime;
        private readonly IGarmeVanServiceSystem serviceSystem;
        private readonly GarmeVan.Modules.Environment.Environment environment;
        private readonly SafeConfigLoader rootConfigLoader;
        /// <summary>
        /// Stays null until RegisterShellController runs. Dispose checks for null to decide whether
        /// it must stop keep-alive mode itself.
        /// </summary>
        private WatchdogSupervisor watchdogSupervisor;
        private Security security;

        /// <summary>
        /// Set when the main service is reported. CanLog(false) returns false until it is set,
        /// which silences all logging and runtime calls made before that point.
        /// </summary>
        private bool runtimeWindowHandleUpdated;
        private bool monitorListUpdated;
        /// <summary>
        /// Also set from the return value of PrepareServices in
        /// ReportRuntimeWillChangeEmergencyMode, not only by InformConnectionStatus.
        /// </summary>
        private bool everythingIsReady;
        private bool vncIsReady;
        /// <summary>
        /// Gates CanLoadConfig(false), so config is loaded only after the content service is
        /// reported.
        /// </summary>
        private bool protectedDesktopIsReady;

        /// <summary>
        /// Only builds objects. The proxies are created before their pipe client is started, and no
        /// connection is opened here.
        /// </summary>
        public ShellHost()
        {
            container = new Container();
            serviceLogger = clientToServiceLogger.GetProxy<IGarmeVanServiceLogger>();
            serviceKeyboardDriver = clientToServiceLogger.GetProxy<IGarmeVanServiceKeyboardDriver>();
            serviceRuntime = clientToServiceLogger.GetProxy<IGarmeVanServiceRuntime>();
            serviceSystem = clientToServiceLogger.GetProxy<IGarmeVanServiceSystem>();
            environment = new GarmeVan.Modules.Environment.Environment(
                JsonSerializerHelper.DefaultSerializer);
            rootConfigLoader = new SafeConfigLoader(
                clientToServiceLogger,
                clientToServiceConfigMain);
        }

        /// <summary>
        /// Disposes the RPC server first so no calls come in during teardown. The logger client is
        /// disposed last, so the closing log message can still be sent.
        /// </summary>
        public void Dispose()
        {
            rpcServerToShell.Dispose();

            // Keep-alive is stopped here only if startup never created a watchdog supervisor.
            if (CanLog(false))
            {
                if (watchdogSupervisor == null)
                {
                    serviceRuntime.StopKeepAliveMode();
                }
            }

            container.Dispose();

            SystemEventsWatcher.SessionEnding -= OnSessionEnding;

            clientToServiceConfigMain.Dispose();
            LogToService(LogLevel.LOG_NOTICE, "ShellController destructed", "ShellController.cs", LogType.CLogMisc);
            clientToServiceLogger.Dispose();
        }

        public void ReportGarmeVanServiceStarted() => ConnectToServiceCompleted(false);

        /// <summary>
        /// Unsubscribes from session ending when the shell or the runtime is the target, so
        /// OnShellExiting will not also stop keep-alive. It relies on watchdogSupervisor, which is
        /// set only after startup has finished.
        /// </summary>
        public void ReportRuntimeWillExit(ExitSettings settings)
        {
            if ((settings.Target & ExitTarget.Shell) == ExitTarget.Shell || (settings.Target & ExitTarget.Runtime) == ExitTarget.Runtime)
            {
                SystemEventsWatcher.SessionEnding -= OnSessionEnding;
            }

            LogToService(LogLevel.LOG_NOTICE, string.Format("WillExit {0}", settings), "ShellController.cs", LogType.CLogMisc);

            watchdogSupervisor.ApplyExitSettings(settings);
        }

        /// <summary>
        /// Reads from security, which exists only after ActivateSecurityAsync.
        /// </summary>
        public IntPtr ShellWindowHandle => security.DesktopProtector.ProtectorWindowHandle;

        public IntPtr ShellNextWindowHandle => security.DesktopProtector.ProtectorNextWindowHandle;

        /// <summary>
        /// Starts the Explorer shell if UWP support is needed, or if the config loaded and
        /// UseGarmeVanShell is false; otherwise it starts the custom shell. Example: needed=false
        /// with UseGarmeVanShell=true gives the custom shell, and needed=false with a config that
        /// failed to load also gives the custom shell.
        /// </summary>
        public Task SetUwpSupportNeeded(bool needed)
        {
            var garmeVanShellConfigured =
                rootConfigLoader.CouldLoadConfig && !rootConfigLoader.Config.System.UseGarmeVanShell;

            if (needed || garmeVanShellConfigured)
            {
                return security.ExplorerProtector.ExplorerController.StartExplorerShell(
                    () => {LogToService(LogLevel.LOG_INFORMATION, $@"ExplorerShell fully started.", "ShellController.cs", LogType.CLogMisc);});
            }

            return security.ExplorerProtector.ExplorerController.StartCustomShell(() =>
            {
                LogToService(LogLevel.LOG_INFORMATION, "Shell is not explicitly configured - not using ExplorerShell for Shell.",
                    "ShellController.cs", LogType.CLogMisc);
            });
        }

        /// <summary>
        /// If startup has not yet seen all three services and the request is not a flag clear,
        /// waits for the services again synchronously, with no status callback. It then restarts
        /// keep-alive with a restart delay of zero, and either forwards the mode or asks for a
        /// failure exit of the shell.
        /// </summary>
        public void ReportRuntimeWillChangeEmergencyMode(EmergencyMode emergencyMode)
        {
            if (!everythingIsReady && emergencyMode != EmergencyMode.ClearEmergencyFlag)
            {
                everythingIsReady = WaitingForServices.PrepareServices(null, CancellationToken.None);

                ConnectToServiceCompleted(true);

                if (everythingIsReady)
                {
                    watchdogSupervisor.SetEmergencyMode(emergencyMode);
                    return;
                }

                // Shell-only normal exit marked as a failure, keeping the autostart entry.
                var exitSettings = new ExitSettings();
                exitSettings.Target = ExitTarget.Shell;
                exitSettings.Type = ExitType.Normal;
                exitSettings.Reason = "Components we need aren't available";
                exitSettings.AsFailure = true;
                exitSettings.RemoveAutoStart = false;
                ReportRuntimeWillExit(exitSettings);
                return;
            }

            // Reached when startup was already complete or the request clears the flag.
            watchdogSupervisor.SetEmergencyMode(emergencyMode);
        }

        public bool IsFirstRuntimeStart => watchdogSupervisor.IsInitialRuntimeStart;

        /// <summary>
        /// Wires up RPC logging (everything if the registry asks for it, otherwise errors only),
        /// authorization failures and the handler instance before the startup sequence runs. It
        /// registers the current dispatcher and the pipe server with Ponger as pingable components,
        /// and installs the minidump exception handler before any startup work.
        /// </summary>
        public async Task InitializeAsync()
        {
            serviceLogger.LogRPCSystem(
                rpcServerToShell,
                RegistryAccess.ShouldLogRPC ? RPCLogFlags.All : RPCLogFlags.Errors,
                "ShellController.cs");

            rpcServerToShell.ClientNotAuthorized += OnClientNotAuthorized;

            if (RegistryAccess.ShouldLogRPC)
            {
                rpcServerToShell.Handler.Error += Handler_Error;
            }

            rpcServerToShell.Handler.RegisterInstance(this);

            Ponger.Current.AddPingableDispatcher(Dispatcher.CurrentDispatcher, "ShellDispatcher");
            Ponger.Current.AddMessageServerAsPingable(rpcServerToShell);
            Ponger.Current.PingTimeoutImminent += OnPingTimeoutImminent;
            Ponger.Current.PingerNotReachable += OnPingerNotReachable;

            SetTopLevelUnhandledExceptionHandler();

            await RunStartupSequenceAsync();
        }

        /// <summary>
        /// Runs the service wait on the thread pool so it does not block the dispatcher that
        /// RunStartupSequenceAsync continues on.
        /// </summary>
        private Task<bool> ListTaskFuncAsync() => Task.Run((Func<bool>)runMonitorGathering);

        /// <summary>
        /// The service wait starts first and runs alongside the rest. Each await resolves either
        /// when its service is reported or when the wait ends, so startup always moves on. The RPC
        /// server starts only after security and the watchdog supervisor exist.
        /// </summary>
        private async Task RunStartupSequenceAsync()
        {
            var prepareServicesTask = ListTaskFuncAsync();

            await shellWindowHandleTCS.Task;

            if (!CheckSingleInstance())
            {
                return;
            }

            // True only if the main service was reported; when the wait simply ended, the
            // keyboard, crash and keep-alive steps are skipped.
            if (runtimeWindowHandleUpdated)
            {
                CheckSuppressionModeAfterError();
                WatchdogCheckHasCrashedAbnormally();
                ConnectToServiceCompleted(false);

                // Waits for the content service too, so that ActivateSecurityAsync can load
                // config.
                await monitorListCreatedTCS.Task;
            }

            LogStart();

            await ActivateSecurityAsync();

            SetIconArrangementBehavior();

            await prepareServicesTask;

            ExecuteAutoRunEntryIfSetup();
            RegisterShellController();
            rpcServerToShell.Start();

            // Reflects the flags set by InformConnectionStatus, not the boolean returned by
            // prepareServicesTask.
            if (everythingIsReady)
            {
                LogToService(LogLevel.LOG_INFORMATION, "Shell started with all components ready", "ShellController.cs", LogType.CLogMisc);
            }
            else
            {
                LogToService(LogLevel.LOG_NOTICE, "Shell started without all components ready", "ShellController.cs", LogType.CLogMisc);
            }
        }

        /// <summary>
        /// Builds one log line per RPC error, adding the stack trace on a new line only when there
        /// is one. Example: method "Foo" gives "JSONRPC Error &lt;code&gt;: &lt;message&gt;
        /// received during invocation of Foo"; with no method, the trailing clause is dropped.
        /// </summary>
        private void Handler_Error(global::JsonRPC.Messages.Client.Error error, string id, string method)
        {
            var stackTrace = error.ToException().StackTrace;

            if (!string.IsNullOrEmpty(stackTrace))
            {
                stackTrace = "\r\nStackTrace: " + stackTrace;
            }

            if (string.IsNullOrEmpty(method))
            {
                LogToService(LogLevel.LOG_ERR, string.Format("JSONRPC Error {0}: {1}{2}", (global::JsonRPC.Messages.Client.Error.ErrorCode)error.Code, error.Message, stackTrace), "ShellController.cs", LogType.CLogMisc);
                return;
            }

            LogToService(LogLevel.LOG_ERR, string.Format("JSONRPC Error {1}: {2}{3} received during invocation of {0}", method, (global::JsonRPC.Messages.Client.Error.ErrorCode)error.Code, error.Message, stackTrace),
                "ShellController.cs",
                LogType.CLogMisc);
        }

        private void LogStart()
        {
            // The shell start mode comes from the command line and defaults to
            // OnlyAfterGpoStartMenu, as in the other two lookups below.
            var enumValue = CommandLineHelper.GetEnumValue<ShellStartMode>("shellStartMode", ShellStartMode.OnlyAfterGpoStartMenu);

            LogToService(LogLevel.LOG_NOTICE, "VERSION: " + Version.Code, "ShellController.cs", LogType.CLogMisc);

            LogToService(LogLevel.LOG_INFORMATION, string.Format("ShellStartMode: {0} processId={1}", enumValue, ProcessEx.CurrentProcessId), "ShellController.cs", LogType.CLogMisc);
        }

        /// <summary>
        /// Must run after ActivateSecurityAsync, because the supervisor is built from security. It
        /// is registered in the container before Initialize is called.
        /// </summary>
        private void RegisterShellController()
        {
            watchdogSupervisor = new WatchdogSupervisor(security);

            container.RegisterInstance(watchdogSupervisor);
            watchdogSupervisor.Initialize();
        }

        /// <summary>
        /// Loads the config only if the content service has been reported. Otherwise Security
        /// receives a loader that has not loaded, and its CouldLoadConfig checks decide what
        /// happens.
        /// </summary>
        private Task ActivateSecurityAsync()
        {
            LogToService(LogLevel.LOG_DEBUG, "Activating Security", "ShellController.cs", LogType.CLogMisc);
            if (CanLoadConfig(false))
                rootConfigLoader.Load();
            security = new Security(rootConfigLoader, environment, serviceLogger);

            container.RegisterInstance(security);
            return security.ActivateAsync();
        }

        /// <summary>
        /// Reads the current minimized-window metrics into an unmanaged buffer, ORs ARW_HIDE into
        /// iArrange and writes the struct back, so the other fields keep their values. cbSize must
        /// be set before the get call.
        /// </summary>
        private void SetIconArrangementBehavior()
        {
            var metrics = new User32.MINIMIZEDMETRICS
            {
                cbSize = (uint)Marshal.SizeOf<User32.MINIMIZEDMETRICS>()
            };

            using (var memory = SafeHGlobalHandle.CreateFromStructure(ref metrics))
            {
                User32.SystemParametersInfo(User32.SPI.SPI_GETMINIMIZEDMETRICS, 0U, (IntPtr)memory, 0);
                memory.AsRef<User32.MINIMIZEDMETRICS>().iArrange |= User32.ARW.ARW_HIDE;
                User32.SystemParametersInfo(User32.SPI.SPI_SETMINIMIZEDMETRICS, 0U, (IntPtr)memory, 0);
            }
        }

        /// <summary>
        /// On a second instance, logs a warning and asks WPF to shut down; the false return ends
        /// RunStartupSequenceAsync.
        /// </summary>
        private bool CheckSingleInstance()
        {
            if (SingleApplicationController.SelfIsFirstInstance())
            {
                return true;
            }

            LogToService(LogLevel.LOG_WARNING, "SingleApplicationController reports another instance of Shell running", "ShellController.cs", LogType.CLogMisc);
            Application.Current.Shutdown();
            return false;
        }

        /// <summary>
        /// Does nothing without a logger connection, since the call goes through the same Service
        /// pipe client.
        /// </summary>
        private void WatchdogCheckHasCrashedAbnormally()
        {
            if (!CanLog(false))
            {
                return;
            }

            serviceRuntime.CheckGarmeVanHasCrashedAbnormally();
        }

        /// <summary>
        /// Acts only when the keyboard driver is active: it enables specialized blocking first,
        /// then turns off the full keyboard block.
        /// </summary>
        private void CheckSuppressionModeAfterError()
        {
            if (!CanLog(false))
            {
                return;
            }

            if (!serviceKeyboardDriver.IsGarmeVanDriverActive)
            {
                return;
            }

            serviceKeyboardDriver.EnableSpecializedBlocking();
            serviceKeyboardDriver.DisableFullKeyboardBlock();
        }

        /// <summary>
        /// Hands the minidump helper InitVncConfigIfNecessary, which returns the config's
        /// CreateProcessDumpOnFailure setting (or true on beta). It also passes a callback that
        /// logs the trigger message and the event-log writer.
        /// </summary>
        private void SetTopLevelUnhandledExceptionHandler()
        {
            MiniDumpHelper.HandleUnhandledApplicationExceptionsByCreatingMiniDump(
                InitVncConfigIfNecessary,
                (string message) =>
                {
                    LogToService(LogLevel.LOG_NOTICE, "TriggeringMinidump: " + message, "ShellController.cs", LogType.CLogMisc);
                },
                MiniDumpHelper.WriteEventLogEntry);
        }

        /// <summary>
        /// Runs the autorun entry only in OnlyAfterGpoStartMenu mode, with auto logon active and no
        /// debugger attached. Exceptions are logged, not thrown. ShellAtSystemStartup only logs a
        /// warning, and other modes do nothing.
        /// </summary>
        private void ExecuteAutoRunEntryIfSetup()
        {
            if (!CanLog(false))
            {
                return;
            }

            var enumValue = CommandLineHelper.GetEnumValue<ShellStartMode>("shellStartMode", ShellStartMode.OnlyAfterGpoStartMenu);

            switch (enumValue)
            {
                case ShellStartMode.OnlyAfterGpoStartMenu:
                    if (!serviceSystem.IsAutoLogonActive)
                    {
                        return;
                    }

                    if (Debugger.IsAttached)
                    {
                        LogToService(LogLevel.LOG_WARNING, "Not trying to run AutoRun entry because debugger attached", "ShellController.cs", LogType.CLogMisc);
                        return;
                    }

                    try
                    {
                        LogToService(LogLevel.LOG_DEBUG, "Trying to run action AutoRun entry if setup", "ShellController.cs", LogType.CLogMisc);

                        if (AutoRunHelper.Run())
                        {
                            LogToService(LogLevel.LOG_DEBUG, "Action AutoRun entry successfully launched", "ShellController.cs", LogType.CLogMisc);
                        }
                        else
                        {
                            LogToService(LogLevel.LOG_DEBUG, "Action AutoRun entry didn't launch (NO AutoRun entry or NO AutoRun rights)", "ShellController.cs", LogType.CLogMisc);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogToService(LogLevel.LOG_ERR, string.Format("Got exception while trying to run AutoRun: {0}", ex), "ShellController.cs", LogType.CLogMisc);
                    }

                    break;
                case ShellStartMode.ShellAtSystemStartup:
                    LogToService(LogLevel.LOG_WARNING, "Shell start mode is ShellAtSystemStartup - NOT running action EXE in AutoRun", "ShellController.cs", LogType.CLogMisc);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Starts runtime keep-alive unless the mode is ForceShellAtSystemStartup. Then it starts
        /// Ponger and subscribes to session ending. It is reached from startup, from
        /// ReportGarmeVanServiceStarted and from the emergency-mode path.
        /// </summary>
        private void ConnectToServiceCompleted(bool WaitForEmergencyMode)
        {
            if (!CanLog(false))
            {
                return;
            }

            if (CommandLineHelper.GetEnumValue<ShellStartMode>("shellStartMode", ShellStartMode.OnlyAfterGpoStartMenu) != ShellStartMode.ForceShellAtSystemStartup)
            {
                // The null-conditional chains fall back to the defaults when no config was loaded.
                var shellPingTimeOutInSeconds = rootConfigLoader?.Config?.System?.Watchdog?.ShellPingTimeOutInSeconds ?? 60;
                var shellPingGracePeriodInSeconds = rootConfigLoader?.Config?.System?.Watchdog?.ShellPingGracePeriodInSeconds ?? 180;

                // The grace period has a floor of 180: a configured 120 becomes 180, while 300
                // stays 300. In the emergency path the restart delay is 0; otherwise it is the
                // configured value, or 30.
                serviceRuntime.StartKeepAliveMode(
                    ProcessEx.CurrentProcessId,
                    shellPingTimeOutInSeconds,
                    Math.Max(shellPingGracePeriodInSeconds, 180),
                    WaitForEmergencyMode
                        ? 0
                        : rootConfigLoader?.Config?.System?.Watchdog?.ShellRestartDelayInSeconds ?? 30);
            }

            if (!Ponger.Current.Start("WatchdogShell", true))
            {
                LogToService(LogLevel.LOG_WARNING, "Ponger start wasn't successful", "ShellController.cs", LogType.CLogMisc);
            }
            else
            {
                LogToService(LogLevel.LOG_DEBUG, "Ponger was started", "ShellController.cs", LogType.CLogMisc);
            }

            // Removing the handler before adding it keeps a single subscription when this method
            // runs more than once.
            SystemEventsWatcher.SessionEnding -= OnSessionEnding;
            SystemEventsWatcher.SessionEnding += OnSessionEnding;
        }

        /// <summary>
        /// Hands the work to the thread pool so the session-ending event handler returns at once.
        /// </summary>
        private void OnSessionEnding(object sender, global::Microsoft.Win32.SessionEndingEventArgs e) => Task.Run(new Action(OnShellExiting));

        private void OnPingerNotReachable(bool firstFailure)
        {
            if (!CanLog(false))
            {
                return;
            }

            if (firstFailure)
            {
                LogToService(LogLevel.LOG_ERR, "Watchdog couldn't not be reached for the first time", "ShellController.cs", LogType.CLogMisc);
                return;
            }

            LogToService(LogLevel.LOG_WARNING, "Watchdog couldn't not be reached again after the first time", "ShellController.cs", LogType.CLogMisc);
        }

        private void OnPingTimeoutImminent(PingableComponent[] pendingPingables)
        {
            if (!CanLog(false))
            {
                return;
            }

            LogToService(
                LogLevel.LOG_WARNING,
                "GarmeVanShell timeout is imminent for: " + string.Join(", ", pendingPingables.Select(pingable => pingable.Description)),
                "ShellController.cs",
                LogType.CLogMisc);
        }

        /// <summary>
        /// With false, refuses until the main service has been reported. After that it reuses a
        /// started client, or tries to start one with the value 10000. A failed start is tried
        /// again on the next call.
        /// </summary>
        private bool CanLog(bool connectToLogger)
        {
            if (!runtimeWindowHandleUpdated && !connectToLogger)
            {
                return false;
            }

            if (clientToServiceLogger.IsStarted)
            {
                return true;
            }

            return clientToServiceLogger.Start(10000, false);
        }

        /// <summary>
        /// Same pattern as CanLog, gated on the content service being reported.
        /// </summary>
        private bool CanLoadConfig(bool connectToConfig)
        {
            if (!protectedDesktopIsReady && !connectToConfig)
            {
                return false;
            }

            if (clientToServiceConfigMain.IsStarted)
            {
                return true;
            }

            return clientToServiceConfigMain.Start(10000, false);
        }

        /// <summary>
        /// Every log call in this class passes through here and is dropped without error while
        /// CanLog is false. OnClientNotAuthorized is the exception, as it calls serviceLogger
        /// directly.
        /// </summary>
        private void LogToService(LogLevel level, string message, string fileName, LogType type)
        {
            if (!CanLog(false))
            {
                return;
            }

            serviceLogger.SafeLog(
                level,
                message,
                fileName,
                type,
                null);
        }

        private void OnClientNotAuthorized(MessageServer server, ClientConnection connection, IClientConnectionAuthorizator authorizator)
        {
            serviceLogger.Error(
                "Client " + connection.GetClientConnectionInfo() + " is not authorized to connect",
                "ShellController.cs",
                LogType.CLogMisc,
                null);
        }

        /// <summary>
        /// Waits for the services while reporting each one to InformConnectionStatus. Afterwards it
        /// completes the four startup sources with false. TrySetResult does nothing on a source
        /// already set to true, so real results are kept and no await is left hanging.
        /// </summary>
        private bool runMonitorGathering()
        {
            var action = new ServiceIsRunningDelegate(InformConnectionStatus);

            var cancellationToken = CancellationToken.None;

            var success = WaitingForServices.PrepareServices(action, cancellationToken);

            monitorListCreatedTCS.TrySetResult(false);
            shellWindowHandleTCS.TrySetResult(false);
            protectedDesktopIsReadyTCS.TrySetResult(false);
            vncIsReadyTCS.TrySetResult(false);

            return success;
        }

        /// <summary>
        /// Each service flag is set once, on its service's first report. Example: main then content
        /// sets monitorListUpdated; if the remote service was reported earlier, everythingIsReady
        /// is set in the same call, otherwise on the remote report.
        /// </summary>
        private void InformConnectionStatus(string text)
        {
            if (text == GarmeVanServiceController.GarmeVanServiceName
                && !runtimeWindowHandleUpdated)
            {
                runtimeWindowHandleUpdated = true;
                shellWindowHandleTCS?.TrySetResult(true);
            }
            else if (text == GarmeVanServiceController.GarmeVanContentServiceName
                && !protectedDesktopIsReady)
            {
                protectedDesktopIsReady = true;
                protectedDesktopIsReadyTCS.TrySetResult(true);
            }
            else if (text == GarmeVanServiceController.SiteRemoteServiceName && !vncIsReady)
            {
                vncIsReady = true;
                vncIsReadyTCS.TrySetResult(true);
            }

            if (runtimeWindowHandleUpdated && protectedDesktopIsReady && !monitorListUpdated)
            {
                monitorListUpdated = true;
                monitorListCreatedTCS.TrySetResult(true);
            }

            if (monitorListUpdated && vncIsReady && !everythingIsReady)
            {
                everythingIsReady = true;
                everythingIsReadyTCS.TrySetResult(true);
            }
        }

        /// <summary>
        /// Beta builds always allow dumps. Otherwise both connections must be available, and a
        /// separate loader reads the config fresh. Any failure, or a missing Debug section, yields
        /// false.
        /// </summary>
        private bool InitVncConfigIfNecessary()
        {
            if (RegistryAccess.IsBeta)
            {
                return true;
            }

            if (!CanLog(false))
            {
                return false;
            }

            if (!CanLoadConfig(false))
            {
                return false;
            }

            var config = new SafeConfigLoader(
                clientToServiceLogger,
                clientToServiceConfigMain);

            config.Load();

            if (!config.CouldLoadConfig)
            {
                return false;
            }

            var configWithMetaData = config.Config;

            if (configWithMetaData == null)
            {
                return false;
            }

            return configWithMetaData.Debug?.CreateProcessDumpOnFailure ?? false;
        }

        /// <summary>
        /// Logs, stops keep-alive and unsubscribes, so a later session-ending event does not repeat
        /// this.
        /// </summary>
        private void OnShellExiting()
        {
            if (!CanLog(false))
            {
                return;
            }

            LogToService(LogLevel.LOG_WARNING, "System is stopping now", "ShellController.cs", LogType.CLogMisc);
            serviceRuntime.StopKeepAliveMode();

            SystemEventsWatcher.SessionEnding -= OnSessionEnding;
        }
    }
}
