/*
 * Declares the watchdog's callback signatures: starting and stopping, finishing with an error
 * flag, process events tagged by ProcessType, output lines, start failures, ping timeout, exit of
 * all processes, and memory figures in bytes.
 */
using System.Diagnostics;

namespace GarmeVan.Watchdog
{
    public delegate void WatchdogAllProcessesExitedEventHandler(WatchdogProcessExitedEventArgs args);

    public delegate void WatchdogFinishedEventHandler(bool finishedWithError);

    public delegate void WatchdogMemoryLimitReachedEventHandler(ulong memoryUsedInBytes);

    public delegate void WatchdogMemoryScannedEventHandler(ulong memoryUsedInBytes);

    /// <summary>
    /// Because the parameter is out, each handler must assign the process array before returning.
    /// </summary>
    public delegate void WatchdogMemoryScanningEventHandler(out Process[] processes);

    public delegate void WatchdogPingTimeoutEventHandler();

    public delegate void WatchdogProcessEventHandler(Process process, ProcessType type);

    public delegate void WatchdogProcessStandardOutputMessageEventHandler(string data);

    public delegate void WatchdogProcessStartFailedEventHandler(System.Exception exception);

    public delegate void WatchdogStartingEventHandler();

    public delegate void WatchdogStoppingEventHandler();
}
