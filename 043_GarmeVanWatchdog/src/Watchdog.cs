/*
 * Starts one configured program as the watched main process and keeps it running. Start or
 * StartAndWait either creates the process or adopts a running one. StartProcessPostprocessing then
 * attaches the child and indirect process watchers, an optional pinger and an optional memory
 * watcher, and sets the state to Started. When the main process exits, or the watchers report that
 * every tracked process is gone, Process_Exited either finishes through StopProcessHandler or
 * counts failures and schedules a delayed restart through StartProcessHandler. Stop,
 * RestartIfPossible and Terminate kill the tracked processes and loop until StopProcessed sets
 * exitedMre. syncRoot guards most state, syncRootProcessWatcher guards the two watcher references,
 * and a new start requires the Exited state.
 */
namespace GarmeVan.Watchdog
{
    using GarmeVan.Common;
    using GarmeVan.Common.Contracts.Logger;
    using GarmeVan.Common.Contracts.Service;
    using GarmeVan.Common.Processes;
    using GarmeVan.Configuration;
    using GarmeVan.Uwp;
    using GarmeVan.Watchdog.ProcessWatcher;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Kapselt einen Prozess der gestartet werden soll. Kümmert sich um den Neustart und das Beenden dieses Prozesses
    /// </summary>
    public class Watchdog : ILogGenerator, IDisposable
    {
        /// <summary>
        /// Guards state, kioskProcess, pinger, memoryWatcher and the restart decision. Monitor
        /// locks are reentrant, so nested calls on the same thread take it again without blocking:
        /// StartProcess calls WatchProcess, which calls StartProcessPostprocessing. Code that waits
        /// for exit handling, such as StopProcess, must not hold it while waiting.
        /// </summary>
        private readonly object syncRoot = new object();
        /// <summary>
        /// Guards only the two watcher references. StopProcessed takes it while already holding
        /// syncRoot, so any code that needs both locks takes syncRoot first.
        /// </summary>
        private readonly object syncRootProcessWatcher = new object();
        /// <summary>
        /// Created signalled so a wait before any start does not block. It is reset when a start
        /// begins and set by StopProcessed once the state is Exited. StopProcess polls it to know
        /// when shutdown has finished. Dispose nulls it, and the wait loop checks for null.
        /// </summary>
        private ManualResetEvent exitedMre = new ManualResetEvent(true);
        /// <summary>
        /// Every terminate, exit check, exit registration, lifetime link and elevated start goes
        /// through this helper set.
        /// </summary>
        private ProcessHelpers processHelpers = new ProcessHelpers(null);

        private ChildProcessesWatcher childProcessesWatcher;
        private IndirectlyLaunchedProcessesWatcher indirectlyLaunchedProcessesWatcher;
        private bool isDisposed;
        private bool usesPongerModule;
        /// <summary>
        /// True after a Stop request. It blocks the restart decision and the pending delayed
        /// restart, and it clears the failure flag passed to Finished.
        /// </summary>
        private bool isTerminating;
        /// <summary>
        /// Only set when StartAsChildProcess is configured. StopProcessed disposes it together with
        /// the watchers.
        /// </summary>
        private IDisposable ownerLifetimeLink;
        /// <summary>
        /// The current main process. Exit callbacks capture their own process and compare it with
        /// this field, so callbacks from an earlier run or from a cleared process are ignored.
        /// StopProcessed and OnInternalErrorExited set it to null.
        /// </summary>
        private Process kioskProcess;
        private MemoryWatcher memoryWatcher;
        private Pinger pinger;
        private ProcessRespondingWatcher processRespondingWatcher;
        /// <summary>
        /// Number of consecutive failing exits. StartProcessHandler resets it to 1 after a long
        /// enough run and to 0 once the allowed count is exceeded.
        /// </summary>
        private int restartCount;
        /// <summary>
        /// UTC time at which postprocessing finished, or null while a start is in progress.
        /// StartProcessHandler uses it to measure how long the last run lasted.
        /// </summary>
        private DateTime? processStart;
        private WatchdogState state;
        private bool allowRestart;
        private WatchdogConfig config;
        /// <summary>
        /// Keeps the configuration given to Start, whereas config can later be replaced by an
        /// alternative configuration during restarts.
        /// </summary>
        private WatchdogConfig initialConfig;

        /// <summary>
        /// Es ist auch der Neustart möglich. Falls das Beenden vom Watchdog initiiert wird, auf false setzen.
        /// </summary>
        public bool AllowRestart
        {
            get
            {
                return allowRestart;
            }
            set
            {
                // Read by StartProcessHandler when it decides on a restart. Start sets it back to
                // true each time.
                allowRestart = value;
            }
        }

        /// <summary>
        /// Die aktuelle Konfiguration
        /// </summary>
        public WatchdogConfig Config
        {
            get
            {
                return config;
            }

            // Written by Start and by StartProcessHandler when an alternative configuration takes
            // over. The delayed restart compares object references against this value to detect
            // such a change.
            private set
            {
                config = value;
            }
        }

        /// <summary>
        /// Die initiale Konfiguration wie sie bei Start übergeben wurden.
        /// </summary>
        public WatchdogConfig InitialConfig
        {
            get
            {
                return initialConfig;
            }

            private set
            {
                initialConfig = value;
            }
        }

        /// <summary>
        /// Watchers and pingers created later receive whatever instance is current when they are
        /// built.
        /// </summary>
        public ProcessHelpers ProcessHelpers
        {
            get => processHelpers;
            set => processHelpers = value;
        }

        public void Dispose()
        {
            // Only the first call gets past this check. Stop is called after the lock is released
            // because it waits for exit handling that runs on other threads and needs syncRoot.
            lock (syncRoot)
            {
                if (isDisposed)
                {
                    return;
                }

                isDisposed = true;
            }
            Stop();
            // Disposed only after Stop has returned, because the StopProcess wait loop still uses
            // this event.
            exitedMre?.Dispose();
            exitedMre = null;
        }

        /// <summary>
        /// Wird vor dem Start des Watchdogs ausgelöst
        /// </summary>
        public event WatchdogStartingEventHandler Starting;

        /// <summary>
        /// Wird vor dem automatischen oder Aufruf von Stop ausgelöst
        /// </summary>
        public event WatchdogStoppingEventHandler Stopping;

        /// <summary>
        /// Wird ausgelöst, wenn der Watchdog ohne Neustart beendet wird
        /// </summary>
        public event WatchdogFinishedEventHandler Finished;

        /// <summary>
        /// Wird nach dem Start eines überwachten Prozesses ausgelöst
        /// </summary>
        public event WatchdogProcessEventHandler ProcessStarted;

        /// <summary>
        /// Wird ausgelöst, wenn ein überwachter Prozess beendet wurde.
        /// </summary>
        public event WatchdogProcessEventHandler ProcessExited;

        /// <summary>
        /// Wird ausgelöst, wenn alle Prozesse beendet wurden.
        /// </summary>
        public event WatchdogAllProcessesExitedEventHandler AllProcessesExited;

        /// <summary>
        /// Wird bei Fehlschlag des Starts ausgelöst.
        /// </summary>
        public event WatchdogProcessStartFailedEventHandler MainProcessStartFailed;

        /// <summary>
        /// Wird ausgelöst wenn der Hauptprozess Daten auf stderr schreibt
        /// </summary>
        public event WatchdogProcessStandardOutputMessageEventHandler MainProcessStandardError;

        /// <summary>
        /// Wird ausgelöst wenn der Hauptprozess Daten auf stdout schreibt
        /// </summary>
        public event WatchdogProcessStandardOutputMessageEventHandler MainProcessStandardOut;

        /// <summary>
        /// Wird ausgelöst, wenn der Ping ein Timeout erreicht
        /// </summary>
        public event WatchdogPingTimeoutEventHandler PingTimeout;

        /// <summary>
        /// Wird ausgelöst, wenn die maximale Speichernutzung überschritten wurde
        /// </summary>
        public event WatchdogMemoryLimitReachedEventHandler MemoryLimitReached;

        /// <summary>
        /// Wird nach einem erfolgreichen Scan der Speichernutzung ausgelöst
        /// </summary>
        public event WatchdogMemoryScannedEventHandler MemoryScanned;

        /// <inheritdoc/>
        public event LogGeneratedEventHandler LogGenerated;

        /// <summary>
        /// Startet das Programm und wartet, bis der Hauptprozess gestartet ist. Wirft eine Exception wenn der Start fehlschlägt.
        /// </summary>
        /// <param name="config">Konfiguration für den Start des Prozesses</param>
        /// <param name="startTimeout">Maximale Wartezeit auf den Start</param>
        public void StartAndWait(WatchdogConfig config, TimeSpan? startTimeout = null)
        {
            // Both handlers touch finishedEvent only under this lock, and the finally block
            // disposes and nulls it under the same lock. A start event that arrives late therefore
            // never signals a disposed event.
            object subSyncRoot = new object();
            Exception startException = null;

            ManualResetEvent finishedEvent = null;

            // Receives the exception that OnInternalErrorExited passes through
            // MainProcessStartFailed and releases the wait.
            void ExceptionHandler(Exception e)
            {
                lock (subSyncRoot)
                {
                    startException = e;
                    finishedEvent?.Set();
                }
            }

            // Only the main process counts as started; starts of child or indirect processes are
            // ignored.
            void ProcessCreatedHandler(Process p, ProcessType processType)
            {
                if (processType != ProcessType.Main)
                    return;

                lock (subSyncRoot)
                {
                    finishedEvent?.Set();
                }
            }

            // Subscribed before Start because Start raises ProcessStarted or
            // MainProcessStartFailed synchronously on this thread. If the subscription came later,
            // the event would be missed and the method would wait until the timeout or forever.
            ProcessStarted += ProcessCreatedHandler;
            MainProcessStartFailed += ExceptionHandler;

            finishedEvent = new ManualResetEvent(false);
            try
            {
                // throws if error
                Start(config);

                // The WaitOne result is discarded, so a timeout returns normally without an
                // exception. Without a timeout the call waits until one of the two events arrives.
                if (startTimeout != null)
                {
                    _ = finishedEvent.WaitOne(startTimeout.Value);
                }
                else
                {
                    _ = finishedEvent.WaitOne();
                }
            }
            finally
            {
                ProcessStarted -= ProcessCreatedHandler;
                MainProcessStartFailed -= ExceptionHandler;
                lock (subSyncRoot)
                {
                    finishedEvent.Dispose();
                    finishedEvent = null;
                }
            }

            // A start failure reported by the event is rethrown on the caller's thread only after
            // the handlers have been removed.
            if (startException != null)
            {
                throw startException;
            }
        }

        /// <summary>
        /// Startet den überwachte Prozess.
        /// </summary>
        /// <param name="config">Konfiguration für den Start des Prozesses</param>
        /// <param name="existingProcess">Existierender Prozess</param>
        public void Start(WatchdogConfig config, Process existingProcess = null)
        {
            // The lock is held across the whole start, so an exit callback for a process that dies
            // immediately waits until the state is Started. Only a watchdog in the Exited state
            // can be started, and Config and InitialConfig receive the same object.
            lock (syncRoot)
            {
                if (state != WatchdogState.Exited)
                {
                    throw new InvalidOperationException($"Watchdog must be in state {WatchdogState.Exited} to be started. State of watchdog is {state}");
                }

                this.InitialConfig = config;
                this.Config = config;

                // Clears the restart flags left over from a previous Stop.
                AllowRestart = true;
                isTerminating = false;
                this.StartProcess(existingProcess);
            }
        }

        /// <summary>
        /// Shared by Start and the delayed restart task in StartProcessHandler. Both need the state
        /// to be Exited.
        /// </summary>
        private void StartProcess(Process existingProcess)
        {
            lock (syncRoot)
            {
                if (state != WatchdogState.Exited)
                {
                    throw new InvalidOperationException($"Watchdog must be in state {WatchdogState.Exited} to be started. State of watchdog is {state}");
                }

                // Starting blocks a second start and makes StopProcess treat the watchdog as
                // active.
                state = WatchdogState.Starting;
                processStart = null;
                exitedMre?.Reset();

                try
                {
                    // Raised under syncRoot before the process is created, so subscribers must not
                    // wait on other threads that need this lock.
                    Starting?.Invoke();

                    // Falls existierender Prozess übergeben wird, muss der Prozess nicht gestartet werden.
                    if (existingProcess != null)
                    {
                        StartProcessPostprocessing(Config, existingProcess);
                    }
                    else
                    {
                        WatchProcess(Config);
                    }

                    // A creation path that leaves no main process is handled as an internal error.
                    if (kioskProcess == null)
                    {
                        OnInternalErrorExited(new ArgumentNullException());
                    }
                }
                catch (Exception e)
                {
                    // Any exception from creating, starting or postprocessing ends in
                    // OnInternalErrorExited. That method terminates the process, raises
                    // MainProcessStartFailed and runs the normal exit handling, so Start does not
                    // throw for these failures, and restart counting may schedule another attempt.
                    OnInternalErrorExited(e);
                }
            }
        }

        /// <summary>
        /// Liste der indirekt gestarteten Prozesse.
        /// </summary>
        public Process[] IndirectlyLaunchedProcesses
        {
            get
            {
                // Returns a snapshot taken under the watcher lock, or an empty array before the
                // first start or after StopProcessed has disposed the watcher.
                lock (syncRootProcessWatcher)
                {
                    IndirectlyLaunchedProcessesWatcher watcherLocal = indirectlyLaunchedProcessesWatcher;
                    Process[] processes = watcherLocal ?.Processes;

                    return processes ?? Array.Empty<Process>();
                }
            }
        }

        /// <summary>
        /// Liste der vom direkt gestarteten Prozess erzeugten Prozesse.
        /// </summary>
        public Process[] ChildProcesses
        {
            get
            {
                // Returns a snapshot in the same way; the array is empty when no watcher exists.
                lock (syncRootProcessWatcher)
                {
                    ChildProcessesWatcher watcherLocal = childProcessesWatcher;
                    Process[] processes = watcherLocal ?.Processes;

                    return processes ?? Array.Empty<Process>();
                }
            }
        }

        /// <summary>
        /// Watchdog anhalten ohne Neustart. Beendet die überwachten Prozesse und wartet, bis der Watchdog beendet ist.
        /// </summary>
        public void Stop()
        {
            // Forbids a restart. If the watchdog is already exiting or exited, it only marks
            // termination, which cancels a pending delayed restart.
            this.StopProcess(true);
        }

        /// <summary>
        /// Beendet die überwachten Prozesse, damit der Prozess neu gestartet werden kann.
        /// Wirft eine Exception, falls der Watchdog nicht aktiv ist.
        /// </summary>
        public void RestartIfPossible()
        {
            // Allows a restart. Because StopProcess is called with false, it throws
            // InvalidOperationException when the watchdog is already Exiting or Exited.
            this.StopProcess(false);
        }

        /// <summary>
        /// Terminiert den Hauptprozess hart und beendet danach die Überwachung (Neustart erlaubt).
        /// </summary>
        public void Terminate()
        {
            // Kills the main process first, then stops with restart allowed. Every exception is
            // swallowed, including the one StopProcess throws when a stop is already running.
            try
            {
                this.TerminateProcess(kioskProcess);
                this.StopProcess(false);
            }
            catch
            {
            }
        }

        private void TerminateProcess(Process p)
        {
            try
            {
                // A null process is ignored, and an InvalidOperationException from the terminate
                // helper is swallowed.
                if (p == null)
                {
                    return;
                }

                this.ProcessHelpers.Terminate.Terminate(p);
            }
            catch (InvalidOperationException)
            {
            }
        }

        /// <summary>
        /// Prüfe, ob ein Prozess beendet wurde.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private bool HasExited(Process p)
        {
            // A missing process counts as exited, so StopProcess and AllProcessesExitedHandler
            // treat it as finished.
            if (p == null)
            {
                return true;
            }

            return this.ProcessHelpers.HasExited.HasExited(p);
        }

        private void RegisterOnExited(Process p, Action action, bool isEvent)
        {
            if (p == null)
            {
                return;
            }

            this.ProcessHelpers.RegisterOnExited.RegisterOnExited(p, action, isEvent);
        }

        /// <summary>
        /// Reading Process.Id throws while no OS process is associated with the object, for example
        /// before Start. WatchProcess uses this check to tell whether the process is already
        /// running.
        /// </summary>
        private bool HasAccessibleId(Process p)
        {
            try
            {
                _ = p.Id;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Erzeugt und startet den Hauptprozess und beginnt dessen Überwachung.
        /// </summary>
        /// <param name="processConfig">Konfiguration zum Prozess</param>
        private void WatchProcess(WatchdogConfig processConfig)
        {
            lock (syncRoot)
            {
                // startDelayed is true only for the default path, where the returned Process has
                // not been started yet.
                Process p = OnCreateProcess(processConfig, out var startDelayed);
                kioskProcess = p;

                // Registration happens now unless the helper is a ServiceProcessHelper and the
                // process has no readable Id. An unstarted Process has no Id, so for that helper
                // registration is postponed until after kioskProcess.Start.
                var usesProcessExitedRegHelper = !(ProcessHelpers.RegisterOnExited is ServiceProcessHelper) || HasAccessibleId(kioskProcess);

                if (usesProcessExitedRegHelper)
                {
                    // The callback captures p and ignores the exit if kioskProcess has meanwhile
                    // been replaced or cleared.
                    RegisterOnExited(kioskProcess, delegate
                    {
                        lock (syncRoot)
                        {
                            // check, ob es diesen Prozess noch (aktuell) gibt
                            if (p != kioskProcess)
                            {
                                return;
                            }

                            OnMainProcessExited();
                        }
                    }, !startDelayed);
                }

                // RedirectStandardOut
                if (!processConfig.Process.UseShellExecute)
                {
                    if (processConfig.Process.ReportStandardOut)
                    {
                        kioskProcess.OutputDataReceived += Process_OutputDataReceived;
                    }
                    if (processConfig.Process.ReportStandardError)
                    {
                        kioskProcess.ErrorDataReceived += Process_ErrorDataReceived;
                    }
                }

                // --------------------------------------
                // Start can throw exception!
                // --------------------------------------
                if (startDelayed)
                {
                    // An exception here, for example for a missing file, propagates to the catch
                    // block in StartProcess.
                    kioskProcess.Start();

                    // Registers the postponed exit callback now that the process has an Id.
                    if (!usesProcessExitedRegHelper)
                    {
                        RegisterOnExited(kioskProcess, delegate
                        {
                            lock (syncRoot)
                            {
                                // check, ob es diesen Prozess noch (aktuell) gibt
                                if (p != kioskProcess)
                                {
                                    return;
                                }

                                OnMainProcessExited();
                            }
                        }, !startDelayed);
                    }
                }

                // RedirectStandardOut
                if (!processConfig.Process.UseShellExecute)
                {
                    if (processConfig.Process.ReportStandardOut)
                    {
                        kioskProcess.BeginOutputReadLine();
                    }
                    if (processConfig.Process.ReportStandardError)
                    {
                        kioskProcess.BeginErrorReadLine();
                    }
                }

                // Passing null keeps the kioskProcess set above instead of replacing it.
                StartProcessPostprocessing(processConfig, null);
            }
        }

        /// <summary>
        /// Startet die Process-Watcher, Pinger und MemoryWatcher für den Hauptprozess.
        /// </summary>
        /// <param name="config">watchdog config</param>
        /// <param name="existingProcess">an already running process or null</param>
        private void StartProcessPostprocessing(WatchdogConfig config, Process existingProcess)
        {
            // An adopted process replaces kioskProcess. For newly created processes the field is
            // already set.
            bool existingProcessExists = existingProcess != null;
            if (existingProcessExists)
            {
                lock (syncRoot)
                {
                    this.kioskProcess = existingProcess;
                }
            }

            lock (syncRoot)
            {
                // Returning here leaves the state at Starting. StartProcess then sees the null
                // process and handles it as an internal error.
                if (kioskProcess == null)
                {
                    return;
                }

                Process p = kioskProcess;

                if (this.Config.Process.StartAsChildProcess)
                {
                    try
                    {
                        // If the lifetime link fails, only a warning is logged and the start
                        // continues.
                        this.ownerLifetimeLink = ProcessHelpers.LifetimeLink.LinkLifeTime(kioskProcess);
                    }
                    catch (Exception e)
                    {
                        this.OnLogEntryGenerated("Killjob couldn't kill this process on exit: " + e.Message, LogLevel.Warning);
                    }
                }

                // An adopted process has not gone through WatchProcess, so exit registration and
                // output reading are set up here. Failures to begin reading are ignored.
                if (existingProcessExists)
                {
                    RegisterOnExited(kioskProcess, delegate
                    {
                        lock (syncRoot)
                        {
                            // check, ob es diesen Prozess noch (aktuell) gibt
                            if (p != kioskProcess)
                            {
                                return;
                            }

                            OnMainProcessExited();
                        }
                    }, true);

                    // RedirectStandardOut
                    if (!config.Process.UseShellExecute)
                    {
                        if (config.Process.ReportStandardOut)
                        {
                            try
                            {
                                kioskProcess.OutputDataReceived += Process_OutputDataReceived;
                                kioskProcess.BeginOutputReadLine();
                            }
                            catch
                            {
                            }
                        }
                        if (config.Process.ReportStandardError)
                        {
                            try
                            {
                                kioskProcess.ErrorDataReceived += Process_ErrorDataReceived;
                                kioskProcess.BeginErrorReadLine();
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        if (config.Process.ReportStandardOut)
                        {
                            this.OnLogEntryGenerated("UseShellExecute is set to true while ReportStandardOut is true! Cannot report standard output!", LogLevel.Warning);
                        }
                        if (config.Process.ReportStandardError)
                        {
                            this.OnLogEntryGenerated("UseShellExecute is set to true while ReportStandardError is true! Cannot report standard error!", LogLevel.Warning);
                        }
                    }
                }

                // überwachte Prozesse
                lock (syncRootProcessWatcher)
                {
                    // The child watcher is told to use the Windows hook only for elevated runs.
                    childProcessesWatcher = new ChildProcessesWatcher(kioskProcess, ProcessHelpers, ShouldUseWindowsHook());
                    // Child processes keep the watchdog alive only when configured to. Indirectly
                    // launched processes always do, because their AllProcessesExited subscription
                    // below has no condition.
                    if (Config.ChildProcesses.ProcessesKeepWatchdogAlive)
                    {
                        childProcessesWatcher.AllProcessesExited += ProcessWatcher_AllProcessesExited;
                    }
                    childProcessesWatcher.NewProcess += ChildProcessesWatcher_NewProcess;
                    childProcessesWatcher.ProcessExited += ChildProcessesWatcher_ProcessExited;
                    childProcessesWatcher.InitializeWatcher();

                    indirectlyLaunchedProcessesWatcher = new IndirectlyLaunchedProcessesWatcher(Config.IndirectlyLaunchedPrograms, kioskProcess, ProcessHelpers);
                    indirectlyLaunchedProcessesWatcher.AllProcessesExited += ProcessWatcher_AllProcessesExited;
                    // Forwards new indirect processes as ProcessStarted with ProcessType.Indirect.
                    // Subscriber exceptions are swallowed so they do not reach the watcher.
                    indirectlyLaunchedProcessesWatcher.NewProcess += delegate(Process process, int parentProcessId)
                    {
                        try
                        {
                            ProcessStarted?.Invoke(process, ProcessType.Indirect);
                        }
                        catch
                        {
                        }
                    };

                    indirectlyLaunchedProcessesWatcher.ProcessExited += IndirectlyLaunchedProcessesWatcher_ProcessExited;
                    indirectlyLaunchedProcessesWatcher.InitializeWatcher();
                }

                // Ping Handler
                if (config.PingBehavior.PingType != PingType.None)
                {
                    // erzeuge Pinger
                    pinger = new Pinger(null, true);

                    // ist pongerModule für Prozess vorhanden?
                    switch (config.PingBehavior.PingType)
                    {
                        // Auto inspects the executable for the ponger module, while AppActive
                        // assumes the module is present.
                        case PingType.Auto:
                            usesPongerModule = Ponger.CheckHasPongerModule(Config.Process.FilePath);
                            break;
                        case PingType.AppActive:
                            usesPongerModule = true;
                            break;
                    }

                    /* Responding Watchdog aktivieren, wenn kein Ponger gefunden wird. */
                    if (!usesPongerModule)
                    {
                        processRespondingWatcher = new ProcessRespondingWatcher(kioskProcess, 2000);
                    }

                    pinger.Name = "Watchdog " + GetAppName();
                    pinger.TimedOut += Watchdog_TimedOut;
                    pinger.PingReceived += Watchdog_PingReceived;
                    // Pings target kioskProcess with the configured ping behaviour. Its timeouts
                    // arrive at Watchdog_TimedOut.
                    pinger.Start(Config.PingBehavior, kioskProcess, null);
                }

                // MemoryWatcher
                if (config.MemoryWatcher.Enabled)
                {
                    // erzeuge MemoryWatcher
                    memoryWatcher = new MemoryWatcher();
                    memoryWatcher.LimitReached += OnWatchdogMemoryLimitReachedEventHandler;
                    memoryWatcher.Scanning += OnWatchdogMemoryScanningEventHandler;
                    memoryWatcher.Scanned += OnWatchdogMemoryScannedEventHandler;
                    memoryWatcher.Start(Config.MemoryWatcher);
                }

                // Runtime is measured from here, after all watchers are running.
                // StartProcessHandler compares this time with ResetRestartCountAfterSeconds.
                processStart = DateTime.UtcNow;

                exitedMre?.Reset();
                // From this point StopProcess treats the watchdog as active, and exit handling can
                // run.
                state = WatchdogState.Started;
            }

            try
            {
                // Raised after the state is Started; StartAndWait waits for this Main
                // notification. Subscriber exceptions are swallowed, so they cannot turn a
                // successful start into an internal error through the catch block in StartProcess.
                ProcessStarted?.Invoke(kioskProcess, ProcessType.Main);
            }
            catch
            {
            }
        }

        private void IndirectlyLaunchedProcessesWatcher_ProcessExited(Process process, int processId)
        {
            try
            {
                // Copies the delegate once before invoking it and swallows subscriber exceptions
                // so they do not reach the watcher's thread.
                WatchdogProcessEventHandler e = ProcessExited;
                if (e != null)
                {
                    e(process, ProcessType.Indirect);
                }
            }
            catch
            {
            }
        }

        private void ChildProcessesWatcher_ProcessExited(Process process, int processId)
        {
            try
            {
                // Reports child exits as ProcessExited with ProcessType.Child and swallows
                // subscriber exceptions.
                WatchdogProcessEventHandler e = ProcessExited;
                if (e != null)
                {
                    e(process, ProcessType.Child);
                }
            }
            catch
            {
            }
        }

        private void ChildProcessesWatcher_NewProcess(Process process, int processId)
        {
            try
            {
                // Reports new child processes as ProcessStarted with ProcessType.Child and
                // swallows subscriber exceptions.
                WatchdogProcessEventHandler e = ProcessStarted;
                if (e != null)
                {
                    e(process, ProcessType.Child);
                }
            }
            catch
            {
            }
        }

        private bool ShouldUseWindowsHook()
        {
            // Returns true only when RunAs is set and Elevated is exactly true. StopProcess also
            // uses the result to choose kill methods.
            if (Config.RunAs == null)
            {
                return false;
            }

            return Config.RunAs.Elevated == true;
        }

        /// <summary>
        /// Beenden der Überwachung.
        /// </summary>
        /// <param name="mustNotRestart">Neustart verbieten</param>
        private void StopProcess(bool mustNotRestart)
        {
            List<Process> processes;
            bool isUwpApp;

            lock (syncRoot)
            {
                // ignoriere mehrfachen Aufruf
                if (state == WatchdogState.Exiting || state == WatchdogState.Exited)
                {
                    if (mustNotRestart)
                    {
                        this.isTerminating = true;
                        return;
                    }

                    throw new InvalidOperationException($"Watchdog must be in state {WatchdogState.Exited} to be started. State of watchdog is {state}");
                }

                // Raised under syncRoot while the state still shows the watchdog as running.
                this.Stopping?.Invoke();

                // State aktualisieren
                state = WatchdogState.Exiting;

                // Pinger stoppen.
                this.isTerminating = mustNotRestart;
                // Stopping these first prevents a ping timeout or a memory limit from starting
                // another stop during shutdown.
                this.pinger?.Stop();
                this.memoryWatcher?.Stop();
            }

            // From here on syncRoot is not held. Exit callbacks on other threads need that lock to
            // reach StopProcessed and set exitedMre, which ends the loop below.
            processes = new List<Process>();
            isUwpApp = !string.IsNullOrEmpty(Config.Process.UwpFullPackageName);

            // Each pass collects the processes still alive and kills them. The loop repeats while
            // any were found, then waits in one-second slices until exitedMre is set. For example,
            // the main process dies in the first pass, the second pass finds nothing, and the loop
            // ends once its exit handling has set the event. If exitedMre is null, the loop ends
            // as soon as no processes are found.
            do
            {
                // besorge alle Prozesse
                processes.Clear();
                // Indirectly launched processes are always killed. Child processes are killed only
                // with TerminateOnStop.
                processes.AddRange(IndirectlyLaunchedProcesses);

                if (kioskProcess != null)
                {
                    // A UWP main process is terminated directly rather than being handed to
                    // ProcessKiller.
                    if (isUwpApp)
                    {
                        try
                        {
                            if (!HasExited(kioskProcess))
                            {
                                TerminateProcess(kioskProcess);
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        try
                        {
                            if (!HasExited(kioskProcess))
                            {
                                processes.Add(kioskProcess);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                if (Config.ChildProcesses.TerminateOnStop)
                {
                    processes.AddRange(ChildProcesses);
                }

                if (processes.Count > 0)
                {
                    // For UWP apps every collected process is terminated hard, without a grace
                    // period.
                    if (isUwpApp)
                    {
                        foreach (Process appProcess in processes)
                        {
                            try
                            {
                                if (!HasExited(appProcess))
                                {
                                    TerminateProcess(appProcess);
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    else
                    {
                        // Elevated runs use only the KillProcess method and skip the is-running
                        // check. Other runs allow every method.
                        bool isElevated = ShouldUseWindowsHook();

                        // The custom action sees the same processes first, and its exceptions are
                        // ignored. ProcessKiller still runs afterwards.
                        if (Config.ExitBehavior?.CustomTerminationAction != null)
                        {
                            try
                            {
                                Config.ExitBehavior.CustomTerminationAction.Invoke(processes.ToArray());
                            }
                            catch (Exception)
                            {
                            }
                        }

                        // The processes get TimeToWaitForExitInSeconds to exit. Any process that
                        // does not close by itself is logged through OnBeforeFinalProcessKill
                        // before it is killed.
                        ProcessKiller.KillProcesses(processes.ToArray(), new ProcessKillerConfig
                        {
                            TimeToWaitForExit = TimeSpan.FromSeconds(Config.ExitBehavior.TimeToWaitForExitInSeconds),
                            Methods = isElevated ? ProcessKillerMethods.KillProcess : ProcessKillerMethods.All,
                            CheckProcessIsRunning = !isElevated,
                            OnProcessDidNotCloseVoluntarily = OnBeforeFinalProcessKill,
                            ProcessHelpers = this.ProcessHelpers
                        });
                    }
                }
            }
            while (processes.Count > 0 || (exitedMre != null && !exitedMre.WaitOne(TimeSpan.FromSeconds(1))));
        }

        private string GetProcessDescription(Process appProcess)
        {
            string commandLine = null;
            string path = null;
            string pid = null;

            // Each value is read separately; a failure leaves only that value null.
            try
            {
                pid = appProcess.Id.ToString();
            }
            catch
            {
            }

            try
            {
                commandLine = ProcessEx.GetCommandLine(appProcess);
            }
            catch
            {
            }

            try
            {
                path = appProcess.MainModule.FileName;
            }
            catch
            {
            }

            StringBuilder sb = new StringBuilder();
            // Without a process id only a fixed text is returned. The command line is appended
            // only when the executable path is known.
            if (string.IsNullOrEmpty(pid))
            {
                return "unknown process id";
            }

            _ = sb.Append("Process Id: '" + pid + "'. ");

            if (!string.IsNullOrEmpty(path))
            {
                _ = sb.Append("Executable file of process: '" + path + "'");
                if (!string.IsNullOrEmpty(commandLine))
                {
                    _ = sb.Append(", command line: " + commandLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Erzeuge einen neuen Prozess mit einer von der Konfiguration abhängigen Strategie.
        /// </summary>
        /// <param name="config">Konfiguration des Prozesses</param>
        /// <param name="startDelayed"> Flag das anzeigt, ob Process zurückgegeben wird und der Aufrufer Process.Start noch ausführen muss!</param>
        /// <returns>the created process</returns>
        protected virtual Process OnCreateProcess(WatchdogConfig config, out bool startDelayed)
        {
            // A UWP app is launched immediately and looked up by the id the launcher returns, so
            // startDelayed is false.
            if (!string.IsNullOrEmpty(config.Process.UwpFullPackageName))
            {
                startDelayed = false;

                uint pId = UWPLauncher.LaunchApp(config.Process.UwpFullPackageName, config.Process.Arguments, NativeUWPMethods.UWPPackageIdentifierType.FullPackageName, null, OnUwpLauncherLog);

                try
                {
                    return Process.GetProcessById((int)pId);
                }
                catch (Exception ex)
                {
                    this.OnLogEntryGenerated(
                        string.Format("AppLauncher could not find a process with the expected ProcessId '{0}' (HResult: 0x{1:X8}, Type: {2}).", pId, ex.HResult, ex.GetType().Name),
                        LogLevel.Error);
                    // Rethrows after logging, so StartProcess handles this as an internal error.
                    throw;
                }
            }

            // The helper has already started the elevated process. A null result is turned into an
            // exception.
            if (config.RunAs?.Elevated == true)
            {
                startDelayed = false;
                return CreateElevatedProcess(config) ?? throw new InvalidOperationException("Couldn't start elevated process because of some limitation in underlying Windows process creation API.");
            }

            // Default path: the process is returned unstarted, and WatchProcess calls Start after
            // it has attached its handlers.
            startDelayed = true;
            return CreateGarmeVanProcess(config);
        }

        private Process CreateGarmeVanProcess(WatchdogConfig config)
        {
            if (string.IsNullOrEmpty(config.Process.FilePath))
            {
                throw new InvalidDataException("No file path of the process to start is configured.");
            }

            // A relative FilePath is resolved against the current directory; Path.Combine keeps a
            // rooted path unchanged. The working directory defaults to the folder of the
            // executable, so FilePath bin\app.exe gives the working directory bin under the
            // current directory.
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), config.Process.FilePath));
            string workingpath = string.IsNullOrEmpty(config.Process.WorkingDirectory) ? System.IO.Path.GetDirectoryName(fullPath) : System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), config.Process.WorkingDirectory));

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = fullPath,
                Arguments = config.Process.Arguments,
                WorkingDirectory = workingpath,
                UseShellExecute = config.Process.UseShellExecute,
                Verb = config.Process.Verb
            };

            // Streams are redirected only when shell execute is off and reporting is requested.
            // Otherwise a warning is logged below.
            startInfo.RedirectStandardOutput = !config.Process.UseShellExecute && config.Process.ReportStandardOut;
            startInfo.RedirectStandardError = !config.Process.UseShellExecute && config.Process.ReportStandardError;

            if (config.Process.UseShellExecute)
            {
                if (config.Process.ReportStandardOut)
                {
                    this.OnLogEntryGenerated("UseShellExecute is set to true while ReportStandardOut is true! Cannot report standard output!", LogLevel.Warning);
                }
                if (config.Process.ReportStandardError)
                {
                    this.OnLogEntryGenerated("UseShellExecute is set to true while ReportStandardError is true! Cannot report standard error!", LogLevel.Warning);
                }
            }

            // The password is copied character by character into a SecureString. Shell execute is
            // turned off because starting under other credentials requires that, and
            // LoadUserProfile defaults to false when it is not set.
            if (!string.IsNullOrEmpty(config?.RunAs?.UserName))
            {
                startInfo.UserName = config.RunAs.UserName;
                startInfo.Domain = config.RunAs.Domain;
                var password = new SecureString();
                var passwordStr = config.RunAs.Password;
                for (int i = 0; i < passwordStr.Length; i++)
                {
                    char c = passwordStr[i];
                    password.AppendChar(c);
                }

                startInfo.Password = password;
                startInfo.UseShellExecute = false;
                startInfo.LoadUserProfile = config.RunAs.LoadUserProfile ?? false;
            }

            if (config.Window != null)
            {
                startInfo.CreateNoWindow = config.Window.NoWindow;
                // The configured WindowStyle is converted to ProcessWindowStyle by EnumConverter.
                startInfo.WindowStyle = EnumConverter<WindowStyle, ProcessWindowStyle>.ToEnum(config.Window.WindowStyle);
            }

            // EnableRaisingEvents lets the Process raise its Exited event.
            return new Process
            {
                StartInfo = startInfo,
                EnableRaisingEvents = true
            };
        }

        private Process CreateElevatedProcess(WatchdogConfig config)
        {
            // Paths are resolved the same way as in CreateGarmeVanProcess. The window is visible
            // unless Window.NoWindow is set.
            string fullPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), config.Process.FilePath));
            string workingpath = string.IsNullOrEmpty(config.Process.WorkingDirectory) ? System.IO.Path.GetDirectoryName(fullPath) : System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Directory.GetCurrentDirectory(), config.Process.WorkingDirectory));

            var showWindow = config.Window == null || !config.Window.NoWindow;

            return this.ProcessHelpers.StartElevatedProcess.StartElevatedProcess(new StartElevatedProcessData
            {
                FilePath = fullPath,
                Arguments = config.Process.Arguments,
                WorkingDirectory = workingpath,
                Visible = showWindow,
                UiAccess = config.RunAs?.UiAccess ?? false,
                ChildProcess = config.Process?.StartAsChildProcess ?? false
            });
        }

        public WatchdogProcessRelationship GetProcessRelationship(uint processId)
        {
            lock (syncRootProcessWatcher)
            {
                // Checks the main process, then indirect, then child processes; the first match
                // wins.
                if (this.kioskProcess?.Id == processId)
                {
                    return WatchdogProcessRelationship.Main;
                }

                if (this.IndirectlyLaunchedProcesses.Any(e => e.Id == processId))
                {
                    return WatchdogProcessRelationship.Indirect;
                }

                if (this.ChildProcesses.Any(e => e.Id == processId))
                {
                    return WatchdogProcessRelationship.Child;
                }

                return WatchdogProcessRelationship.None;
            }
        }

        /// <summary>
        /// Räumt nach dem Beenden auf und meldet, dass alle Prozesse beendet wurden.
        /// </summary>
        private void StopProcessed(WatchdogProcessExitedEventArgs e)
        {
            lock (syncRoot)
            {
                // Once the state is Exited, further calls return at once, so only the first exit
                // path cleans up.
                if (state == WatchdogState.Exited)
                {
                    return;
                }

                // Watchdog ist beendet.
                state = WatchdogState.Exited;

                // Bearbeite Ping/Pong nicht weiter.
                processRespondingWatcher?.Dispose();
                // Pinging and watching are torn down before the watcher lists, the lifetime link
                // and kioskProcess are released.
                processRespondingWatcher = null;

                pinger?.Dispose();
                pinger = null;

                memoryWatcher?.Dispose();
                memoryWatcher = null;

                lock (syncRootProcessWatcher)
                {
                    childProcessesWatcher?.Dispose();
                    childProcessesWatcher = null;

                    indirectlyLaunchedProcessesWatcher?.Dispose();
                    indirectlyLaunchedProcessesWatcher = null;
                }
                ownerLifetimeLink?.Dispose();
                ownerLifetimeLink = null;

                kioskProcess = null;

                // Setting the event ends the wait loop in StopProcess, even when a restart follows
                // later.
                exitedMre?.Set();

                // Raised under syncRoot. StartProcessHandler checks RestartWhenPossible and
                // ConfigToUseAfterRestart only after this point, so subscribers can change the
                // restart decision through the event arguments.
                var copy = AllProcessesExited;
                copy?.Invoke(e);
            }
        }

        /// <summary>
        /// Beendet den Watchdog ohne Neustart.
        /// </summary>
        private void StopProcessHandler()
        {
            WatchdogProcessExitedEventArgs e;
            lock (syncRoot)
            {
                // The exit code is read before StopProcessed clears kioskProcess. ExitCode throws
                // while no finished process is associated, in which case the value stays null.
                int? exitCode = null;
                try
                {
                    exitCode = kioskProcess?.ExitCode;
                }
                catch
                {
                }

                // The exit counts as a failure when there is no exit code, the code is negative,
                // or every exit is configured as a failure. For example, code 0 gives false and
                // code -1 gives true.
                bool isCancel = exitCode == null || exitCode < 0 || Config.ExitBehavior.RestartBehavior.HandleEveryExitAsFailure;
                e = new WatchdogProcessExitedEventArgs(false, isCancel, exitCode, this);
                this.StopProcessed(e);
            }

            // A failure is reported only when the exit was not caused by Stop.
            Finished?.Invoke(e.ExitCountsAsFailure && !isTerminating);
        }

        /// <summary>
        /// Prüfe anhand der Status-Informationen, ob ein Neustart erfolgen soll, und plane ihn gegebenenfalls ein.
        /// </summary>
        private void StartProcessHandler()
        {
            lock (syncRoot)
            {
                var restartBehavior = Config.ExitBehavior.RestartBehavior;
                var isCancel = true;
                int? exitCode = null;
                try
                {
                    exitCode = kioskProcess?.ExitCode;
                }
                catch
                {
                }

                // A null exit code makes this comparison false, so isCancel stays true. Code 3
                // gives HandleEveryExitAsFailure, and a missing code counts as a failure.
                if (exitCode >= 0)
                {
                    isCancel = restartBehavior.HandleEveryExitAsFailure;
                }

                var processExitedEventArgs = new WatchdogProcessExitedEventArgs(true, isCancel, exitCode, this);

                var logStringBuilder = new StringBuilder();

                // Cleans up and raises AllProcessesExited before the decision, so handlers can
                // still change the event arguments read below.
                this.StopProcessed(processExitedEventArgs);

                if (processExitedEventArgs.RestartWhenPossible && AllowRestart && !isTerminating)
                {
                    if (processExitedEventArgs.ExitCountsAsFailure)
                    {
                        var countdown = TimeSpan.FromSeconds(restartBehavior.ResetRestartCountAfterSeconds);
                        // Counts only failing exits. If the last run lasted longer than
                        // ResetRestartCountAfterSeconds and that value is not zero, counting
                        // starts again at 1. For example, with 3 allowed restarts within 60
                        // seconds, three quick failures give counts 1 to 3; a fourth gives 4,
                        // which exceeds the limit, and the count goes back to 0.
                        if (processStart != null && countdown != TimeSpan.Zero && (DateTime.UtcNow - processStart.Value) > countdown)
                        {
                            restartCount = 1;
                        }
                        else
                        {
                            restartCount++;
                        }

                        if (restartCount > restartBehavior.CountOfAllowedRestarts)
                        {
                            logStringBuilder.Append($"Start failed {restartBehavior.CountOfAllowedRestarts} times in a row. Watchdog disables further restarts. ");
                            restartCount = 0;
                            // Past the limit, restarts stop unless an alternative configuration
                            // exists. That configuration is used only when no exit handler has
                            // already supplied one.
                            if (restartBehavior.AlternativeConfigWhenAllowedRestartsAreExceeded == null)
                            {
                                // Disable any restarts
                                processExitedEventArgs.RestartWhenPossible = false;
                                logStringBuilder.Append("No alternative configuration defined.");
                            }
                            else if (processExitedEventArgs.ConfigToUseAfterRestart == null)
                            {
                                Config = restartBehavior.AlternativeConfigWhenAllowedRestartsAreExceeded;
                                logStringBuilder.Append("Using defined alternative ExitBehavior.RestartBehavior.AlternativeConfigWhenAllowedRestartsAreExceeded for next start.");
                            }
                            else
                            {
                                // during runtime we got a new config. do not override this
                                logStringBuilder.Append("A config for after restart has programmatically been set during exit event handler.");
                            }
                        }
                        else
                        {
                            logStringBuilder.Append($"Start {restartCount} of {restartBehavior.CountOfAllowedRestarts} times in a row in timeframe {TimeSpanEx.ToStringEx(countdown)}.");
                        }
                    }

                    // A configuration supplied by an exit handler takes precedence and replaces
                    // Config for the next start.
                    if (processExitedEventArgs.ConfigToUseAfterRestart != null && processExitedEventArgs.RestartWhenPossible)
                    {
                        // Override Config after restart with data from exit event
                        Config = processExitedEventArgs.ConfigToUseAfterRestart;
                        logStringBuilder.Append(" Used alternative watchdog configuration for exit event.");
                    }
                }

                // Finished is raised while syncRoot is still held. Its failure flag is cleared
                // when termination was requested.
                if (!processExitedEventArgs.RestartWhenPossible || !AllowRestart || isTerminating)
                {
                    logStringBuilder.Append(" Exiting watchdog.");
                    this.OnLogEntryGenerated(logStringBuilder.ToString().TrimEnd(), LogLevel.Info);

                    Finished?.Invoke(processExitedEventArgs.ExitCountsAsFailure && !isTerminating);
                    return;
                }

                // Captures the configuration reference so the task can detect whether Config was
                // replaced during the delay.
                var configToUseWhenRestart = this.Config;

                // The restart runs on the thread pool after RestartDelayInSeconds. By then
                // StopProcessed has already set the state to Exited, which StartProcess requires.
                _ = Task.Run(async () =>
                {
                    var restartDelayInSeconds = TimeSpan.FromSeconds(restartBehavior.RestartDelayInSeconds);
                    logStringBuilder.Append(" Waiting " + TimeSpanEx.ToStringEx(restartDelayInSeconds) + " for restart of process.");
                    OnLogEntryGenerated(logStringBuilder.ToString().TrimEnd(), LogLevel.Info);

                    await Task.Delay(restartDelayInSeconds).ConfigureAwait(false);

                    lock (syncRoot)
                    {
                        // Kein Neustart, wenn der Watchdog beendet wird oder sich die Konfiguration geändert hat
                        if (!isTerminating && ReferenceEquals(configToUseWhenRestart, this.Config))
                        {
                            StartProcess(null);
                        }
                        else if (isTerminating)
                        {
                            OnLogEntryGenerated("Start canceled. Watchdog is exiting.", LogLevel.Info);
                        }
                        else if (!ReferenceEquals(configToUseWhenRestart, this.Config))
                        {
                            OnLogEntryGenerated("Start canceled cause configuration has changed since starting the watchdog.", LogLevel.Info);
                        }
                    }
                });
            }
        }

        private void OnInternalErrorExited(Exception e)
        {
            try
            {
                // Logging is wrapped so that a failing log subscriber cannot prevent cleanup.
                OnLogEntryGenerated($@"An internal error occured (0x{e.HResult:X8}). Watchdog will exit. See technical message for details. Message: {e.Message}", LogLevel.Error);
            }
            catch (Exception)
            {
            }

            lock (syncRoot)
            {
                // Terminiere Hauptprozess
                Process processCopy = kioskProcess;
                // The field is cleared before terminating, so the exit callback registered for
                // this process sees a different kioskProcess and does nothing. The exit code stays
                // unknown, so StartProcessHandler and StopProcessHandler count this exit as a
                // failure.
                kioskProcess = null;

                this.TerminateProcess(processCopy);

                try
                {
                    // StartAndWait listens to this event to rethrow the error to its caller.
                    MainProcessStartFailed?.Invoke(e);
                }
                catch (Exception)
                {
                }

                this.Process_Exited();
            }
        }

        private void Process_Exited()
        {
            lock (syncRoot)
            {
                // A missing restart configuration is treated as restarts not being allowed.
                bool allowRestarts = Config?.ExitBehavior?.RestartBehavior?.AllowRestarts ?? false;

                if (isTerminating || !allowRestarts)
                {
                    StopProcessHandler();
                    return;
                }

                StartProcessHandler();
            }
        }

        private void OnMainProcessExited()
        {
            lock (syncRoot)
            {
                // Stopped first so a ping timeout or memory limit cannot start another stop while
                // exit handling runs.
                pinger?.Stop();
                memoryWatcher?.Stop();

                ProcessExited?.Invoke(kioskProcess, ProcessType.Main);

                // Goes through the all-exited check, so the watchdog stays alive while indirect
                // processes, or kept-alive child processes, are still running.
                ProcessWatcher_AllProcessesExited();
            }
        }

        private void ProcessWatcher_AllProcessesExited()
        {
            lock (syncRoot)
            {
                // Both watchers and the main exit callback can end up here, but only the first one
                // runs the exit handling.
                if (state == WatchdogState.Exited)
                {
                    return;
                }

                // True means some tracked process is still alive, so the watchdog keeps running.
                if (AllProcessesExitedHandler())
                {
                    return;
                }

                Process_Exited();
            }
        }

        private void Process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Empty lines are dropped. Data is null when a redirected stream closes.
            if (!string.IsNullOrEmpty(e.Data))
            {
                MainProcessStandardError?.Invoke(e.Data);
            }
        }

        private void Process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Data))
            {
                MainProcessStandardOut?.Invoke(e.Data);
            }
        }

        private bool AllProcessesExitedHandler()
        {
            lock (syncRoot)
            {
                try
                {
                    // Indirect processes always keep the watchdog alive, child processes only when
                    // configured, and so does a main process that has not exited. Any exception
                    // during the check counts as everything having exited.
                    if (IndirectlyLaunchedProcesses.Any() || (Config.ChildProcesses.ProcessesKeepWatchdogAlive && ChildProcesses.Any()))
                    {
                        return true;
                    }

                    return kioskProcess != null && !this.HasExited(kioskProcess);
                }
                catch
                {
                    return false;
                }
            }
        }

        private void OnWatchdogMemoryLimitReachedEventHandler(ulong processMemoryLimitMiB)
        {
            lock (syncRoot)
            {
                // The log entry is written and the event raised under syncRoot.
                this.OnLogEntryGenerated("Reached process memory limit. Restarting watchdog.", LogLevel.Error);
                MemoryLimitReached?.Invoke(processMemoryLimitMiB);
            }

            // Neustart ausführen
            RestartIfPossible();
        }

        private void OnWatchdogMemoryScannedEventHandler(ulong currentMemoryMiB)
        {
            var handler = this.MemoryScanned;

            handler?.Invoke(currentMemoryMiB);
        }

        private void OnWatchdogMemoryScanningEventHandler(out Process[] processes)
        {
            lock (syncRoot)
            {
                // The main process comes first, followed by the child and indirect processes.
                processes = new Process[] { kioskProcess }
                    .Concat(ChildProcesses)
                    .Concat(IndirectlyLaunchedProcesses)
                    .ToArray();
            }
        }

        private void Watchdog_PingReceived(int timeout)
        {
            lock (syncRoot)
            {
                // Kein Pinger wenn konfiguriert
                if (usesPongerModule)
                {
                    return;
                }

                // Prüfe ob der Prozess reagiert.
                try
                {
                    // When there is no responding watcher, no pong is sent from here. If starting
                    // the check throws, a pong is sent directly.
                    processRespondingWatcher?
                        .PingAsync()
                        .ContinueWith(ProcessRespondingWatcher_PingCompleted);
                }
                catch
                {
                    // Falls etwas schief geht, darf das die Pong-Funktionalität nicht stören.
                    this.pinger?.Pong();
                }
            }
        }

        private void Watchdog_TimedOut(Pinger sender)
        {
            lock (syncRoot)
            {
                this.OnLogEntryGenerated("Watchdog got timeout. Timestamps got outdated.", LogLevel.Warning);

                PingTimeout?.Invoke();

                // Terminate is called only when TerminateOnTimeout is set, and after the lock has
                // been released, for the same reason as in the memory limit handler.
                if (!Config.PingBehavior.TerminateOnTimeout)
                {
                    return;
                }
            }

            Terminate();
        }

        public string AppName
        {
            get
            {
                return this.GetAppName();
            }
        }

        private string GetAppName()
        {
            // Returns the UWP package name, otherwise the executable's file name. The process id
            // is added while a main process exists, or Unknown when the id cannot be read.
            if (!string.IsNullOrEmpty(Config.Process.UwpFullPackageName))
            {
                return Config.Process.UwpFullPackageName ?? string.Empty;
            }

            if (kioskProcess == null)
            {
                return Path.GetFileName(Config.Process.FilePath) ?? string.Empty;
            }

            try
            {
                return $"{Path.GetFileName(Config.Process.FilePath)} (Id: {kioskProcess.Id})";
            }
            catch
            {
                return Path.GetFileName(Config.Process.FilePath) + " (Id: Unknown)";
            }
        }

        private void OnUwpLauncherLog(string message)
        {
            try
            {
                this.OnLogEntryGenerated(message, LogLevel.Debug);
            }
            catch (Exception)
            {
            }
        }

        private void OnLogEntryGenerated(string text, LogLevel level)
        {
            // No log entry is built when nobody listens. Each entry carries the current app name
            // in Facility.
            LogGeneratedEventHandler handler = LogGenerated;
            if (handler == null)
            {
                return;
            }

            LogEntry entry = default(LogEntry);
            entry.TimeUTC = DateTime.UtcNow;
            entry.Level = level;
            entry.Facility = "GarmeVan.Watchdog " + GetAppName();
            entry.Text = text;
            entry.Type = LogType.Service;
            handler(entry);
        }

        private void OnBeforeFinalProcessKill(Process p)
        {
            // Passed to ProcessKiller and called for each process that did not close by itself
            // before the final kill.
            this.OnLogEntryGenerated("Process did not shut down controlled by himself (GarmeVan Watchdog):\n" + GetProcessDescription(p) + ".", LogLevel.Warning);
        }

        private void ProcessRespondingWatcher_PingCompleted(Task<bool> t)
        {
            try
            {
                // Sends the pong once the check has finished, whatever its result. A pinger that
                // has already been disposed and cleared is skipped.
                lock (syncRoot)
                {
                    var pingerCopy = this.pinger;
                    pingerCopy?.Pong();
                }
            }
            catch
            {
            }
        }
    }
}
