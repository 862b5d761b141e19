/*
 * Launches an Electron process under a watchdog and exposes RPC methods that the script running
 * inside it calls back. Start turns the config into process and ping settings, wires the watchdog
 * events for logging, ping timeout, process exit and output, then starts the watchdog. Ready, Exit
 * and Dispose close the optional wait dialog under _syncRoot. The _exiting flag, set by Exit and
 * Dispose, is combined with the session state to decide whether an exit of all processes is
 * orderly or ends the host with code -2. Start assigns _config and _runtimeCleanup, which later
 * handlers read.
 */
using DryIoc;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Common.Processes;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Resources;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Watchdog;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace GarmeVan.Runtime
{
    [RPC("garmeVan.core.runtimeScript")]
    public sealed class RuntimeScript : IDisposable
    {

        /// <summary>
        /// Raises RuntimeScriptReady before closing the wait dialog. The dialog exists only if
        /// Start created one, so otherwise the close is skipped.
        /// </summary>
        [JsonRPC.RPC]
        public void Ready() 
        {
            RuntimeScriptReady?.Invoke();

            lock (_syncRoot)
            {
                _waitDialog?.Close();
                _waitDialog = null;
            }
        }

        [JsonRPC.RPC]
        public void RestartNetworkProcess()
        {
            _logger.Warn("Restarting GarmeVan network process on runtime script request...");

            // Each name is searched in turn, and only processes whose command line contains both
            // "--type=utility" and " SK" are killed.
            string[] processes = new[] { "garmeVanNetwork", "chromium" };

            foreach (string processName in processes)
            {
                // With the Electron engine, "chromium" is skipped, so only garmeVanNetwork
                // processes are searched.
                if (_config.System.Browser.Engine == BrowserEngineType.Electron)
                {
                    if (processName == "chromium")
                    {
                        continue;
                    }
                }

                try
                {
                    using MultiDisposable<Process> network = Process.GetProcessesByName(processName).ToMultiDisposable();

                    foreach (Process proc in network)
                    {
                        // Processes whose command line cannot be read come back as null and are
                        // left running.
                        string? cmdLine = proc.GetCommandLine();
                        if (cmdLine != null)
                        {
                            if (cmdLine.Contains("--type=utility") && cmdLine.Contains(" SK"))
                            {
                                proc.TaskKill();
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        public void Start(GarmeVanConfig? config)
        {
            _config = config;
            // With a null config both comparisons are false, so no dialog is shown. A dialog is
            // created only when ShowSplashScreen is false and ShowWaitDialogs is true.
            if (config?.Ui?.ShowSplashScreen == false && config.Ui?.ShowWaitDialogs == true)
            {
                _waitDialog = WaitDialog.Create();
            }

            // The handler is removed in OnAllProcessesExited when the exit is orderly.
            _runtimeCleanup = _session.CreateCleanupHandler(name: "RuntimeScript", priority: -7);

            // The executable is expected at Electron\GarmeVanElectron.exe under the entry
            // assembly's directory, which is also the working directory.
            string baseDir = Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)!;
            var processHelper = new ElectronProcessHelper(Path.Combine(baseDir, "Electron", "GarmeVanElectron.exe"))
            {
                WorkingDir = baseDir,
                EnableMixedSandbox = true,
            };

            if (config != null)
            {
                if (config.Debug.EnableRuntimeScriptRemoteDebugging)
                {
                    processHelper.RemoteDebuggingPort = 8081;
                    _logger.Warn("RuntimeScript enables remote debugging on port 8081...");
                }

                if (config.Debug.LogElectron)
                {
                    processHelper.LogFilePath = _environment.Expand($"%{WellKnownEnvironmentVariables.GarmeVanAppData}%\\log\\electron.txt");
                }

                if (config.Debug.InspectBreakRuntimeScript)
                {
                    processHelper.AllowInspect = true;
                    processHelper.BreakInspect = true;
                    _logger.Warn("RuntimeScript loads in inspection mode on port 9229...");
                }
                else if (config.Debug.InspectRuntimeScript)
                {
                    processHelper.AllowInspect = true;
                    _logger.Warn("RuntimeScript loads in inspection mode on port 9229...");
                }
            }

            if (config?.Debug.DisableRuntimeScriptPing == true)
            {
                _logger.Debug("RuntimeScript ping is disabled...");
            }

            // TerminateOnTimeout is true only when a config exists and DisableRuntimeScriptPing is
            // false. With a null config, null == false yields false, so a timeout does not
            // terminate the process.
            PingBehaviorConfig pingBehavior = new PingBehaviorConfig
            {
                PingType = PingType.RPCProxy,
                TerminateOnTimeout = config?.Debug.DisableRuntimeScriptPing == false,
            };

            // Without a config, the ping timeout and grace period keep the defaults of
            // PingBehaviorConfig.
            if (config != null)
            {
                GarmeVanWatchdogConfig watchdog = config.System.Watchdog;
                pingBehavior.PingTimeOutInSeconds = watchdog.PingTimeOutInSeconds;
                pingBehavior.GracePeriodInSeconds = watchdog.PingGracePeriodInSeconds;
            }

            // The watchdog never restarts the process and waits one second for it to exit. Child
            // processes neither keep it alive nor are terminated on stop. Process settings are
            // read from the helper after all debug options above were applied.
            WatchdogConfig watchdogConfig = new WatchdogConfig
            {
                ExitBehavior = new ExitBehaviorConfig
                {
                    RestartBehavior = new RestartBehaviorConfig
                    {
                        AllowRestarts = false
                    },
                    TimeToWaitForExitInSeconds = 1,
                },

                PingBehavior = pingBehavior,

                ChildProcesses = new ChildProcessConfig
                {
                    ProcessesKeepWatchdogAlive = false,
                    TerminateOnStop = false,
                },

                Process = new ProcessConfig
                {
                    Arguments = processHelper.Arguments,
                    FilePath = processHelper.ElectronFilePath,
                    WorkingDirectory = processHelper.WorkingDir,
                    ReportStandardError = processHelper.RedirectStandardError,
                    ReportStandardOut = processHelper.RedirectStandardOutput,
                },
            };

            // Handlers are attached before _watchdog.Start so that events raised during startup
            // are received.
            _watchdog.LogGenerated += OnLogGenerated;
            _watchdog.PingTimeout += () => { _logger.ShouldNotHappen("RuntimeScript is not responding..."); CreateProcessDump("watchdog is sure");  };
            _watchdog.AllProcessesExited += OnAllProcessesExited;
            // Standard output and error are forwarded only in beta builds.
            if (RegistryAccess.IsBeta)
            {
                _watchdog.MainProcessStandardError += OnMainProcessStandardError;
                _watchdog.MainProcessStandardOut += OnMainProcessStandardOut;
            }
            _watchdog.MainProcessStartFailed += OnMainProcessStartFailed;
            _watchdog.Start(watchdogConfig, null);
        }

        private void OnMainProcessStartFailed(Exception ex)
        {
            _logger.ShouldNotHappen($"Failed to start Electron process -> {ex}");
        }

        /// <summary>
        /// Standard error lines that start with "[info] " or match the SharedMemory errno pattern
        /// below are dropped instead of being logged as errors.
        /// </summary>
        private static string[] _knownErrorStarts = new[] { "[info] " };
        private Regex _errorIgnorer = new Regex(@"^SharedMemory::Create\.\(\) <--- Error: errno=\d+:",RegexOptions.Compiled);

        private void OnMainProcessStandardOut(string arg)
        {
            _logger.Info($"RuntimeScript std out: {arg}");
        }

        private void OnMainProcessStandardError(string arg)
        {
            if (_knownErrorStarts.Any(arg.StartsWith))
            {
                return;
            }

            if (_errorIgnorer.IsMatch(arg))
            {
                return;
            }

            _logger.Error($"RuntimeScript std err: {arg}");
        }

        private void OnAllProcessesExited(WatchdogProcessExitedEventArgs args)
        {
            // The flags are read under _syncRoot because Exit and Dispose set _exiting under the
            // same lock.
            bool expectedExit;
            lock (_syncRoot)
            {
                expectedExit = _session.IsEnding || !_session.IsActive || _exiting;
            }

            if (!expectedExit)
            {
                if (args.MainProcessExitCode.HasValue)
                {
                    // The cast shows negative codes as unsigned, for example -1 becomes 4294967295
                    // (FFFFFFFF).
                    uint exitCode = (uint)args.MainProcessExitCode.Value;
                    _logger.ShouldNotHappen($"All RuntimeScript processes exited unexpectedly with exit code {exitCode} ({exitCode:X08})!");
                }
                else
                {
                    _logger.ShouldNotHappen($"All RuntimeScript process exited unexpectedly!");
                }

                // An unexpected exit terminates the whole host process with code -2, so the return
                // is never reached.
                Environment.Exit(-2);
                return;
            }

            _runtimeCleanup.Remove();
            _logger.Info("RuntimeScript process exited. Session will end orderly.");
        }

        private void CreateProcessDump(string byWhom)
        {
            // A dump is requested only in beta builds or when CreateProcessDumpOnFailure is true.
            // A null _config counts as not true.
            if (!RegistryAccess.IsBeta
                && _config?.Debug.CreateProcessDumpOnFailure != true)
            {
                _logger?.Info($"Not triggering minidump creation :(");
            }
            else
            {

                _logger?.Info($"Triggering minidump creation by whom {byWhom}...");
                // Resolves the MessageClient registered under "garmeVan.core.miniDump" and blocks
                // the calling thread until the dump call completes.
                var messageClient = _container.Resolve<MessageClient>("garmeVan.core.miniDump");
                var proxy = messageClient.GetProxy<IGarmeVanServiceMiniDump>();
                proxy.CreateFullGarmeVanProcessDump().GetAwaiter().GetResult();
            }
        }

        private void OnLogGenerated(GarmeVan.Common.Contracts.Logger.LogEntry args)
        {
            // The entry keeps its level, type, parameters and UTC time, and its text is prefixed.
            // For example, facility "net" and text "up" become "RuntimeScript: net: up".
            _logger.Log(args.Level, "RuntimeScript: " + args.Facility + ": " + args.Text, "runtimeScripting-logevent", args.Type, args.Parameters, args.TimeUTC);
        }

        /// <summary>
        /// Stops the runtime script process and raises <see cref="RuntimeScriptDisposed"/>.
        /// </summary>
        public void Exit()
        {
            lock (_syncRoot)
            {
                // _exiting is set before the watchdog stops, so the resulting OnAllProcessesExited
                // treats the exit as orderly instead of ending the host.
                _exiting = true;
                _waitDialog?.Close();
                _waitDialog = null;
            }
            _watchdog.Stop();

            RuntimeScriptDisposed?.Invoke();

            // Closes any dialog still present after the RuntimeScriptDisposed handlers ran.
            lock (_syncRoot)
            {
                _waitDialog?.Close();
                _waitDialog = null;
            }
        }

        /// <summary>
        /// Works like Exit but disposes the watchdog instead of stopping it, and closes the dialog
        /// only once.
        /// </summary>
        public void Dispose()
        {
            lock (_syncRoot)
            {
                _exiting = true;
                _waitDialog?.Close();
                _waitDialog = null;
            }

            _watchdog.Dispose();

            RuntimeScriptDisposed?.Invoke();
        }

        public event RuntimeScriptReadyEventHandler? RuntimeScriptReady;
        public event RuntimeScriptDisposedEventHandler? RuntimeScriptDisposed;

        private readonly object _syncRoot = new object();
        private readonly Watchdog.Watchdog _watchdog = new Watchdog.Watchdog();
        private readonly Container _container;
        private readonly ILogger _logger;
        private readonly ISession _session;
        private readonly IEnvironment _environment;
        private GarmeVanConfig? _config;
        private bool _exiting;
        /// <summary>
        /// Assigned in Start and read in OnAllProcessesExited.
        /// </summary>
        private ISessionCleanupHandler _runtimeCleanup = null!;
        private WaitDialog? _waitDialog = null;

        public RuntimeScript(Container container, ILogger logger, ISessions sessions, IEnvironment environment)
        {
            _container = container;
            _logger = logger;
            _environment = environment;
            // Only the system session is kept. Its IsEnding and IsActive states decide whether a
            // process exit is expected.
            _session = sessions.System;
        }
    }
}
