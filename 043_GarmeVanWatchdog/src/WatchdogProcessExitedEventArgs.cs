/*
 * Carries the result of the watched processes exiting to handlers.
 */
using GarmeVan.Configuration;

namespace GarmeVan.Watchdog
{
    public class WatchdogProcessExitedEventArgs
    {
        public readonly int? MainProcessExitCode;
        public readonly Watchdog Watchdog;
        /// <summary>
        /// Unlike the readonly fields above, these three stay writable, so a handler can change
        /// them after construction.
        /// </summary>
        public WatchdogConfig ConfigToUseAfterRestart;
        public bool ExitCountsAsFailure;
        public bool RestartWhenPossible;

        /// <summary>
        /// The exitWasProcessFailure argument is stored in ExitCountsAsFailure, and
        /// ConfigToUseAfterRestart starts as null.
        /// </summary>
        public WatchdogProcessExitedEventArgs(bool restartWhenPossible, bool exitWasProcessFailure, int? mainProcessExitCode, Watchdog watchdog)
        {
            this.RestartWhenPossible = restartWhenPossible;
            this.ExitCountsAsFailure = exitWasProcessFailure;
            this.MainProcessExitCode = mainProcessExitCode;
            this.Watchdog = watchdog;
        }
    }
}
