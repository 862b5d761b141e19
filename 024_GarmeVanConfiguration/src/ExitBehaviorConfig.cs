using System;
using System.Diagnostics;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// Represents the configuration of the GarmeVan exit behavior.
    /// </summary>
    public class ExitBehaviorConfig
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExitBehaviorConfig"/> class.
        /// </summary>
        public ExitBehaviorConfig()
        {
            this.RestartBehavior = new RestartBehaviorConfig();
            this.TimeToWaitForExitInSeconds = 10;
            this.WaitForChildProcesses = true;
        }

        /// <summary>
        /// Gets or sets the custom termination action which shall be performed if GarmeVan is going to exit.
        /// </summary>
        public Action<Process[]>? CustomTerminationAction { get; set; }

        /// <summary>
        /// Gets or sets the configuration of the GarmeVan restart behavior.
        /// </summary>
        public RestartBehaviorConfig RestartBehavior { get; set; }

        /// <summary>
        /// Gets or sets the maximum time (in seconds) GarmeVan shall wait for any associated process to terminate.
        /// </summary>
        public long TimeToWaitForExitInSeconds { get; set; }

        /// <summary>
        /// Gets or sets a flag indicating whether GarmeVan shall also wait for child processes.
        /// </summary>
        public bool WaitForChildProcesses { get; set; }
    }
}
