/*
 * Settings for a memory watcher: an on/off switch, byte and percent limits, a timeout, a polling
 * interval and whether system memory is watched.
 */
namespace GarmeVan.Configuration
{
    public class MemoryWatcherConfig
    {
        /// <summary>
        /// Sets both time values to 10 seconds; Enabled and WatchSystemMemory start false, and both
        /// limits start at 0.
        /// </summary>
        public MemoryWatcherConfig()
        {
            TimeoutInSeconds = 10;
            WatchIntervalInSeconds = 10;
        }
        public bool Enabled
        {
            get;
            set;
        }
        public long MaxMemoryUsageInBytes
        {
            get;
            set;
        }
        public double MaxMemoryUsageInPercent
        {
            get;
            set;
        }
        public long TimeoutInSeconds
        {
            get;
            set;
        }
        public long WatchIntervalInSeconds
        {
            get;
            set;
        }
        public bool WatchSystemMemory
        {
            get;
            set;
        }
    }
}
