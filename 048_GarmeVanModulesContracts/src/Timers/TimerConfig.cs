/*
 * Configures a named timer's duration, start and restart flags, and actions, which default to an
 * empty array.
 */
using System;

namespace GarmeVan.Modules.Contracts.Timers
{
    public class TimerConfig
    {
        public string Name;
        public TimerActionConfig[] Actions = Array.Empty<TimerActionConfig>();
        public bool AutoRestart;
        public bool AutoStart;
        public float DurationInSeconds;
    }
}
