/*
 * Base for modules that run a watchdog controller and react to its process events. The controller
 * is created lazily under syncRoot with both handlers attached. Starting it sets watchdogActive
 * and pushes that state to ApplyWatchdogState, stopping clears the flag and pushes it again, and a
 * start of the tracked process type pushes it once more. Flag changes and hook calls happen under
 * the same lock, and SafeInvoke logs each hook's exception so the next step still runs.
 */
using System;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Watchdog;

internal abstract class WatchdogHostBase : ModuleBase
{
    private readonly object syncRoot = new object();

    private readonly IGarmeVanServiceProcesses serviceProcesses;

    private WatchdogController controller;

    /// <summary>
    /// Guards against duplicate start notifications: it is set on the first one and cleared only
    /// when all processes have exited.
    /// </summary>
    private bool mainProcessRunning;

    private bool watchdogActive;

    protected WatchdogHostBase(ILocalization localization, IEnvironment environment, ILogger logger, IGarmeVanServiceProcesses serviceProcesses)
        : base(localization, environment, logger)
    {
        this.serviceProcesses = serviceProcesses;
    }

    private WatchdogController GetController()
    {
        lock (syncRoot)
        {
            if (controller == null)
            {
                controller = new WatchdogController(serviceProcesses, logger, GetWatchdogConfig());
                controller.ProcessStarted += OnProcessStarted;
                controller.AllProcessesExited += OnAllProcessesExited;
            }

            return controller;
        }
    }
    protected abstract WatchdogConfig GetWatchdogConfig();

    protected abstract void ApplyWatchdogState(bool active);

    public ProcessHelpers ProcessHelpers
    {
        get
        {
            // Null until the controller is first created, and again after Dispose.
            return controller?.ProcessHelpers;
        }
    }

    private void OnAllProcessesExited(WatchdogProcessExitedEventArgs args)
    {
        lock (syncRoot)
        {
            SafeInvoke(OnAllExited);
            // Reset after OnAllExited runs, so the next qualifying process start calls OnStarting
            // again.
            mainProcessRunning = false;
        }
    }

    private void OnProcessStarted(System.Diagnostics.Process process, ProcessType processType)
    {
        // Only processes whose type is the enum's zero value go on.
        if (processType != 0)
        {
            return;
        }

        HandleMainProcessStarted();
    }


    public override void Dispose()
    {
        WatchdogController toDispose;
        lock (syncRoot)
        {
            if (controller != null)
            {
                controller.AllProcessesExited -= OnAllProcessesExited;
            }

            toDispose = controller;
            // Cleared under the lock but disposed outside it, so the controller's Dispose does not
            // run while holding syncRoot; a later GetController would create a new one.
            controller = null;
        }

        toDispose?.Dispose();
    }

    protected override async Task StartCoreAsync()
    {
        await GetController().StartAsync(null);
        lock (syncRoot)
        {
            if (!watchdogActive)
            {
                watchdogActive = true;
                SafeInvoke(ApplyStateAfterStart);
            }
        }
    }

    protected override async Task StopServiceAsync()
    {
        lock (syncRoot)
        {
            // This only clears the flag and reapplies state; it makes no call on the controller.
            if (controller != null && watchdogActive)
            {
                watchdogActive = false;
                SafeInvoke(ApplyStateAfterStop);
            }
        }
    }
    private void HandleMainProcessStarted()
    {
        lock (syncRoot)
        {
            if (mainProcessRunning)
            {
                return;
            }

            mainProcessRunning = true;
            // If OnStarting throws, the error is logged and ApplyStateOnProcessStart still runs,
            // with mainProcessRunning already true.
            SafeInvoke(OnStarting);
            SafeInvoke(ApplyStateOnProcessStart);
        }
    }

    protected void StartWatchdog()
    {
        // Blocking counterpart of StartCoreAsync; it starts the controller but does not set
        // watchdogActive or apply state.
        GetController().StartAsync(null).ConfigureAwait(continueOnCapturedContext: false).GetAwaiter()
            .GetResult();
    }

    protected virtual void OnStarting()
    {
    }

    protected virtual void OnAllExited()
    {
    }

    private void SafeInvoke(Action action)
    {
        try
        {
            action();
        }
        catch (Exception ex)
        {
            ((GarmeVan.Common.Contracts.Logger.ILogger)logger).Error(ex.ToString(), StringResolver.GetString(-1889602804), GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
        }
    }

    private void ApplyStateAfterStart()
    {
        ApplyWatchdogState(watchdogActive);
    }

    private void ApplyStateAfterStop()
    {
        ApplyWatchdogState(watchdogActive);
    }

    private void ApplyStateOnProcessStart()
    {
        ApplyWatchdogState(watchdogActive);
    }
}
