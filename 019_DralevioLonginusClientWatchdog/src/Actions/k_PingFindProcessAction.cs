/*
 * Makes sure the watchdog tracks a pinging app under the configured unique name, and copies that
 * app's process into the rule when the rule has none. Every path returns true, so the action only
 * fills the rule's process list and never reports failure.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_PingFindProcessAction : k_ActionBase
    {
        public static string ms_ActionId = "PingFindProcess";

        private string ms_UniqueAppName;

        public k_PingFindProcessAction()
        {
        }

        public void Initialize(IDictionary<string, string> ak_Arguments, string as_UniqueAppName)
        {
            base.Initialize(ak_Arguments);
            ms_UniqueAppName = as_UniqueAppName;
            IsInitialized = true;
        }

        public override bool Execute()
        {
            // When the rule already holds a process, the watchdog is not queried at all.
            if (Rule.ProcessCount > 0)
            {
                return true;
            }

            // If the ping tester does not exist, add it.            
            var pingingApp = Watchdog.GetPingingApp(ms_UniqueAppName);
            if (pingingApp == null)
            {
                // The first run only registers the app; its process is picked up by a later
                // Execute.
                Watchdog.AddPingingApp(ms_UniqueAppName);
                return true;
            }

            // Add to process list, if process is not null.
            if (pingingApp.Process != null)
            {
                // The same Process instance is handed to the rule without an Id check, which is
                // reached only when the rule's list is empty.
                Rule.AddProcess(pingingApp.Process);
            }

            return true;
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            //
            // Get and check arguments
            string ls_PASName;
            // UniqueAppName is the only required key.
            if (!ak_Arguments.TryGetValue("UniqueAppName", out ls_PASName))
            {
                throw new ArgumentException("Argument \"ProgramName\" missing.");
            }

            //
            // Load into object
            Initialize(ak_Arguments, ls_PASName);
        }
    } // class k_PingFindProcessAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
