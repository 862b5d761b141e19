/*
 * Checks that a pinging app's ping counter has grown by at least MinPings since the last
 * successful Execute, and registers the app with the watchdog if it is missing. The first call
 * after initialization or Suspend only records a baseline and returns true.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_PingTimeoutTest : k_ActionBase
    {
        public static string ms_ActionId = "PingTimeoutTest";

        private string ms_UniqueAppName;
        private int mi_MinPings;
        /// <summary>
        /// Null means no baseline yet, so the next call cannot fail.
        /// </summary>
        private int? mi_PreviousPings;

        public k_PingTimeoutTest()
        {
        }

        public void Initialize( IDictionary<string, string> ak_Arguments, string as_UniqueAppName, int ai_MinPings )
        {
            base.Initialize( ak_Arguments );
            ms_UniqueAppName = as_UniqueAppName;
            mi_MinPings = ai_MinPings;
            IsInitialized = true;
        }

        public override bool Execute()
        {
            // If the ping tester does not exist, add it.            
            var pingingApp = Watchdog.GetPingingApp(ms_UniqueAppName);
            if (pingingApp == null)
            {
                Watchdog.AddPingingApp(ms_UniqueAppName);
                // Registration counts as success; counting starts on a later call.
                return true;
            }

            // With MinPings 3 and a baseline of 10, a count of 12 gives 2 and fails. The baseline
            // stays at 10, so a later count of 14 gives 4, passes and moves the baseline to 14.
            if(mi_PreviousPings != null && (pingingApp.Pings - mi_PreviousPings.Value) < mi_MinPings)  
            {
                // This is no success, so if the consecutive check is passed we are in failure state.
                return false;
            }
            // The baseline moves only on success, so growth is measured from the last passing
            // check.
            mi_PreviousPings = pingingApp.Pings;
            return true;
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            //
            // Get and check arguments
            string ls_PASName;
            if (!ak_Arguments.TryGetValue("UniqueAppName", out ls_PASName))
            {
                throw new ArgumentException("Argument \"ProgramName\" missing.");
            }

            string ls_MinPings;
            if (!ak_Arguments.TryGetValue("MinPings", out ls_MinPings))
            {
                throw new ArgumentException("Argument \"MinPings\" missing.");
            }
            // MinPings must parse as an integer; zero or less lets every comparison pass.
            int li_MinPings;
            if (!int.TryParse(ls_MinPings, out li_MinPings))
            {
                throw new ArgumentException("Could not parse argument \"MinPings\" as integer. Argument was: " + ls_MinPings);
            }

            //
            // Load into object
            Initialize(ak_Arguments, ls_PASName, li_MinPings);
        }

        public override void Suspend(TimeSpan ak_Interval)
        {
            base.Suspend(ak_Interval);
            // Dropping the baseline makes the first check after a suspension a fresh start, so
            // pings missed while suspended cannot cause a failure.
            mi_PreviousPings = null;
        }
    } // class k_PingTimeoutTest
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
