/*
 * Holds restart settings for a watched process; the constructor sets defaults: restarts off, no
 * alternative config, a 30-second count reset and a 1-second restart delay.
 */
namespace GarmeVan.Configuration
{
    public class RestartBehaviorConfig
    {
        public RestartBehaviorConfig()
        {
            AllowRestarts = false;
            AlternativeConfigWhenAllowedRestartsAreExceeded = null;
            // 2147483647 is int.MaxValue, so the default restart limit is as high as an int
            // allows, though the property is a long.
            CountOfAllowedRestarts = 2147483647;
            HandleEveryExitAsFailure = false;
            ResetRestartCountAfterSeconds = 30;
            RestartDelayInSeconds = 1;
        }

        public bool AllowRestarts { get; set; }

        public WatchdogConfig AlternativeConfigWhenAllowedRestartsAreExceeded { get; set; }

        public long CountOfAllowedRestarts { get; set; }

        public bool HandleEveryExitAsFailure { get; set; }

        public long ResetRestartCountAfterSeconds { get; set; }

        public long RestartDelayInSeconds { get; set; }
    }
}
