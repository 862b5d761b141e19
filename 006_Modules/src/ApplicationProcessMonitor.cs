/*
 * Runs one configured application under a newly created watchdog and tracks its main process.
 * OnStart builds the watchdog, subscribes its handlers, launches it on a thread-pool task and
 * awaits a completion source that is settled by the first main-process start or by a start
 * failure. OnStop detaches the watchdog under the lock, then stops and disposes it on a background
 * task. The private watchdog field, the public Watchdog property and ProcessId are shared with
 * watchdog event threads and guarded by the monitor lock. Each main-process start or all-exit
 * event updates ProcessId, applies or removes the window-area rule, logs and raises Started or
 * Exited, and an exit that should not restart switches to the stopped state.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Contracts.Applications;
using GarmeVan.Modules.Contracts.Logger;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;
using GarmeVan.Modules.Contracts.Windows;
using GarmeVan.Watchdog;
using ApplicationExitedEventHandler = GarmeVan.Modules.Contracts.Applications.ApplicationExitedEventHandler;
using GarmeVan.Modules.Applications.Factories;
using GarmeVan.Configuration;

// ReSharper disable InconsistentlySynchronizedField

/// <summary>
/// State machine and implementation of running an application
/// </summary>
/// <remarks>
/// By moving this functionality to a special state machine we prevent Application class from complicating
/// while at the same time accomplish better control over starting and stopping applications.
/// </remarks>
internal sealed class ApplicationProcessMonitor : AsyncStartAndStopStateMachine, IDisposable
{
    #region Private variables

    private readonly IApplication application;
    private readonly IApplications applications;
    /// <summary>
    /// Set in OnStart and cleared in OnStop; it is exposed through Watchdog only after a main
    /// process has actually started.
    /// </summary>
    private GarmeVan.Watchdog.Watchdog watchdog;
    private readonly IWindowAreaRestrictor windowAreaRestrictor;
    private readonly ILogger logger;
    private readonly IGarmeVanServiceProcesses serviceProcessHelper;
    /// <summary>
    /// Zero means no main process is recorded; WatchdogOnMainProcessStarted uses this to tell a
    /// first start from a restart, and WatchdogOnAllProcessesExited resets it.
    /// </summary>
    private uint processId;
    private GarmeVan.Watchdog.Watchdog publicWatchdog;
    private readonly object monitor = new object();
    #endregion
    #region Constructor
    public ApplicationProcessMonitor(
      IApplications applications,
      IApplication application,
      IWindowAreaRestrictor windowAreaRestrictor,
      ILogger logger,
      IGarmeVanServiceProcesses serviceProcessHelper = null)
    {
        this.applications = applications;
        this.application = application;
        this.logger = logger;
        this.windowAreaRestrictor = windowAreaRestrictor;
        // May be null; it is passed to ServiceProcessHelper.GetInstance only when the
        // configuration asks for an elevated run.
        this.serviceProcessHelper = serviceProcessHelper;
    }
    #endregion

    #region IApplication region

    public event ApplicationExitedEventHandler Exited;

    public event ApplicationStartedEventHandler Started;

    public Task Start() => SwitchToStartedState();

    public Task Stop() => SwitchToStoppedState();
    #endregion

    #region IDisposable implementation

    /// <summary>
    /// Performs synchronous shutdown of this instance.
    /// </summary>
    public void Dispose()
    {
        // Blocks the calling thread until Stop's task completes, and rethrows its exception if the
        // task faulted.
        Stop().ConfigureAwait(false).GetAwaiter().GetResult();
    }
    #endregion 
    #region AsyncStartAndStopStateMachine implementation

    protected override async Task OnStart()
    {
        // trigger async prepare UWP support
        if (application.Config.StartParameters.Kind == ApplicationKind.Uwp)
        {
            // Awaited before any watchdog is created; if it throws, OnStart fails without
            // subscribing or launching anything.
            await applications.PrepareUWPSupportAsync().ConfigureAwait(false);
        }

        // we will use this task completion source bind to completition of start of new application process
        var tcs = new TaskCompletionSource<object>();
        // maker sure process is configured according to settings
        watchdog = new GarmeVan.Watchdog.Watchdog();
        
        if (application.Config.StartParameters.Kind == ApplicationKind.Uwp)
        {
            // Gives the helper a callback that resolves the package full name from the configured
            // package name, plus a sink that logs its warnings.
            ProcessLaunchHelpers.ResolvePackageOnStarting(watchdog,
                application.Config.WatchdogConfig.Process,
                () => UwpApplicationFactory.ResolvePackageFullName(application.Config.StartParameters.Uwp.PackageName),
                msg => logger.Warn(msg));
        }

        // Local handler that fails the start: it detaches both one-shot handlers under the lock
        // and faults tcs, so the awaiting OnStart rethrows e. TrySetException makes a second call
        // harmless once tcs is settled.
        void OnWatchdogOnMainProcessStartFailed(Exception e)
        {
            lock (monitor)
            {
                // The field can already be null if OnStop ran concurrently.
                if (watchdog != null)
                {
                    watchdog.MainProcessStartFailed -= OnWatchdogOnMainProcessStartFailed;
                    watchdog.ProcessStarted -= OnWatchdogOnMainProcessOnStarted;
                }
            }

            tcs.TrySetException(e);
        }

        // One-shot handler for the first main-process start: it publishes the watchdog through the
        // Watchdog property, unsubscribes itself and the failure handler, and completes tcs so
        // OnStart returns. Later restarts reach only WatchdogOnMainProcessStarted.
        void OnWatchdogOnMainProcessOnStarted(Process process, ProcessType type)
        {
            if (type != ProcessType.Main) return;
            lock (monitor)
            {
                Watchdog = watchdog;

                if (watchdog != null)
                {
                    watchdog.MainProcessStartFailed -= OnWatchdogOnMainProcessStartFailed;
                    watchdog.ProcessStarted -= OnWatchdogOnMainProcessOnStarted;
                }

            }

            tcs.TrySetResult(null);
        }

        // Multicast handlers run in subscription order, so on a first start Watchdog is published
        // before WatchdogOnMainProcessStarted raises Started.
        watchdog.ProcessStarted += OnWatchdogOnMainProcessOnStarted;
        watchdog.ProcessStarted += WatchdogOnMainProcessStarted;
        watchdog.MainProcessStartFailed += OnWatchdogOnMainProcessStartFailed;
        watchdog.AllProcessesExited += WatchdogOnAllProcessesExited;
        watchdog.MainProcessStandardError += WatchdogOnMainProcessStandardError;
        // Standard output lines are logged at info level in the same format as standard error.
        watchdog.MainProcessStandardOut += a=>logger.Info(string.Format(StringResolver.GetString(-1889601321),
            application.Name,
            application.InformativeName,
            application.Config.StartParameters.Kind,
            a));

        watchdog.LogGenerated += WatchdogOnLogGenerated;

        if (application.Config.WatchdogConfig.RunAs?.Elevated == true)
        {
            // Only elevated runs replace the watchdog's process helpers.
            watchdog.ProcessHelpers = ServiceProcessHelper.GetInstance(serviceProcessHelper);
        }

        // start on task pool thread
        Task.Run(() =>
        {
            try
            {
                // Runs on a pool thread and is not awaited; the outcome reaches OnStart only
                // through tcs, and a synchronous throw is routed to the failure handler.
                watchdog.Start(application.Config.WatchdogConfig, null);
            }
            catch (Exception e)
            {
                OnWatchdogOnMainProcessStartFailed(e);
            }
        });
        // Completes when the main process starts, or faults with the start exception.
        await tcs.Task;
    }

    private void WatchdogOnLogGenerated(LogEntry logEntry)
    {
        // Rewrites the entry in place: the original facility and text are folded into the text
        // along with the application's identity, and then the facility is replaced before the
        // entry is forwarded.
        logEntry.Text = string.Format(StringResolver.GetString(-1889601388),
            application.Name, application.InformativeName, application.Config.StartParameters.Kind,
            logEntry.Facility, logEntry.Text);
        logEntry.Facility = StringResolver.GetString(-1889602374);
        logger.WriteLog(logEntry);
    }

    private void WatchdogOnMainProcessStandardError(string error)
    {
        logger.Error(
            string.Format(StringResolver.GetString(-1889601321),
                application.Name,
                application.InformativeName,
                application.Config.StartParameters.Kind,
                error));
    }

    protected override Task OnStop()
    {
        GarmeVan.Watchdog.Watchdog tmpWatchDog;
        // Swaps the watchdog out under the lock, so event handlers and GetProcessRelationship stop
        // seeing it before it is shut down.
        lock (monitor)
        {
            // clear public reference
            Watchdog = null;
            // it will be used in closure
            tmpWatchDog = watchdog;
            watchdog = null;
        }

        // Stop and Dispose run on a pool thread; the null checks cover a stop when OnStart never
        // created a watchdog.
        return Task.Run(() =>
        {
            tmpWatchDog?.Stop();
            tmpWatchDog?.Dispose();
        });
    }

    protected override void OnError(Exception exception)
    {
    }
    #endregion

    /// <summary>
    /// Answers None while idle or in a transition; otherwise it asks the published watchdog, which
    /// is read under the lock and is still null if no main process has started yet.
    /// </summary>
    public WatchdogProcessRelationship GetProcessRelationship(uint processId)
    {
        switch (State)
        {
            case StartStopStates.Starting:
            case StartStopStates.Stopping:
            case StartStopStates.None:
                {
                    return WatchdogProcessRelationship.None;
                }
            default:
                {
                    GarmeVan.Watchdog.Watchdog current;
                    lock (monitor)
                    {
                        current = Watchdog;
                    }

                    // The processId parameter shadows the field of the same name.
                    return current?.GetProcessRelationship(processId)
                           ?? WatchdogProcessRelationship.None;
                }
        }
    }

    /// <summary>
    /// Get the current main process id
    /// </summary>
    public uint ProcessId
    {
        get { return processId; }
        private set { processId = value; }
    }

    public GarmeVan.Watchdog.Watchdog Watchdog
    {
        get { return publicWatchdog; }
        private set { publicWatchdog = value; }
    }

    #region Event handlers
    private void WatchdogOnMainProcessStarted(Process process, ProcessType type)
    {
        if (type != ProcessType.Main) return;

        var isFirstStart = false;
        // update ProcessId
        lock (monitor)
        {
            // Decided under the same lock as the update. Because the all-exited handler resets
            // ProcessId to 0, a start after that counts as first again; a start while 1234 is
            // still recorded counts as a restart.
            isFirstStart = ProcessId == 0;
            ProcessId = (uint)process.Id;
        }

        logger.Info(
            String.Format(StringResolver.GetString(-1889601252),
                isFirstStart ? StringResolver.GetString(-1889601195) : StringResolver.GetString(-1889601211),
                application.Name, application.InformativeName, application.Config.StartParameters.Kind, ProcessId),
            type: LogType.Trace);

        // Re-applies the window-area rule for the new process before Started is raised.
        ApplyWindowsArea();

        Started?.Invoke(application, isFirstStart, ProcessId);
    }

    private void WatchdogOnAllProcessesExited(WatchdogProcessExitedEventArgs e)
    {
        // When the watchdog reports no main exit code, int.MinValue is passed to Exited and the
        // log.
        var exitCode = e.MainProcessExitCode ?? int.MinValue;
        uint pid;
        lock (monitor)
        {
            // pid keeps the old id for the log message, because ProcessId is cleared here.
            pid = ProcessId;
            ProcessId = 0;
        }

        Exited?.Invoke(application, exitCode, e.RestartWhenPossible);
        if (e.RestartWhenPossible)
        {
            logger.Warn(
                string.Format(StringResolver.GetString(-1889601109),
                    exitCode, application.Name, application.InformativeName, application.Config.StartParameters.Kind,
                    pid),
                type: LogType.Trace);
        }
        else
        {
            logger.Info(
                string.Format(StringResolver.GetString(-1889601082),
                    exitCode, application.Name, application.InformativeName, application.Config.StartParameters.Kind,
                    pid),
                type: LogType.Trace);
        }

        RemoveWindowArea();

        // A restartable exit leaves the state as it is so the watchdog can start the process
        // again; otherwise the stop is triggered and its task is not awaited.
        if (!e.RestartWhenPossible)
        {
            // do not restart when not desired
            SwitchToStoppedState();
        }
    }

    private void ApplyWindowsArea()
    {
        // Requires application to be the concrete Application class, otherwise the cast throws; a
        // null rule leaves the restrictor unchanged.
        var newRule = ((GarmeVan.Modules.Applications.Application)application).GetWindowAreaRestriction();
        if (newRule == null)
            return;

        // please note, this function deliberately remove and then add the "rule"
        // A process might restart itself sometimes, like Node.js
        // "restarting" and "setting visibility/position" doesn't necessarilly 
        // preserve the previously set state (restored once automatically to previous state).
        // because of that we remove the rule and re-add it.
        windowAreaRestrictor.RemoveRule(newRule);
        windowAreaRestrictor.AddRule(newRule);
    }

    private void RemoveWindowArea()
    {
        // Looks the rule up again rather than keeping the applied one, so removal uses whatever
        // GetWindowAreaRestriction returns now.
        var oldRule = ((GarmeVan.Modules.Applications.Application)application).GetWindowAreaRestriction();
        if (oldRule != null)
            windowAreaRestrictor.RemoveRule(oldRule);
    }
    #endregion
}
