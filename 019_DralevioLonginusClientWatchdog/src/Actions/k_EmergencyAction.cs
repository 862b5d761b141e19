/*
 * Counts each Execute call as one error and keeps their times in a sliding window. When at least
 * MinErrorsInInterval of them fall within the last interval, only the sub-actions aliased
 * "emergency" run and their results are combined with AND. Otherwise every other sub-action runs
 * and their results are combined with OR. The timestamps are never cleared after an emergency, so
 * further calls inside the window keep taking the emergency branch.
 */
using System;
using System.Collections.Generic;

using Dralevio.Framework.Diagnostic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_EmergencyAction : k_ActionBase
    {
        private static readonly ILogger Log = LoggerFactory.Default.Create("Watchdog.Emergency");

        public static string ms_ActionId = "Emergency";

        int mi_MinErrorsInInterval;
        TimeSpan mr_Interval;

        /// <summary>
        /// Timestamps are appended in call order, so the oldest is at index 0 and pruning removes
        /// from the front.
        /// </summary>
        List<DateTime> mk_ErrorUtcTimes = new List<DateTime>();

        public k_EmergencyAction()
        {
        }

        public void Initialize(IDictionary<string, string> ak_Arguments, int ai_MinErrorsInInterval, TimeSpan ar_Interval)
        {
            base.Initialize(ak_Arguments);
            mi_MinErrorsInInterval = ai_MinErrorsInInterval;
            mr_Interval = ar_Interval;
            IsInitialized = true;
        }

        public override bool Execute()
        {
            DateTime lr_CurrentUtc = DateTime.UtcNow;
            mk_ErrorUtcTimes.Add(lr_CurrentUtc);

            // Pruning runs only once the count reaches the threshold; below it, the list is
            // shorter than the threshold anyway.
            if (mk_ErrorUtcTimes.Count >= mi_MinErrorsInInterval)
            {
                // With a minimum of 3 and 60 seconds, calls at 0, 50 and 100 s leave 50 and 100 s
                // after pruning, so there is no emergency. A call at 110 s keeps 50, 100 and 110
                // s, because 50 is not below the cutoff, so the emergency fires.
                DateTime lr_PastInterval = lr_CurrentUtc.Subtract(mr_Interval);
                // The comparison is strict, so an error exactly at the window start is still
                // counted.
                while (mk_ErrorUtcTimes.Count > 0 && mk_ErrorUtcTimes[0] < lr_PastInterval)
                {
                    mk_ErrorUtcTimes.RemoveAt(0);
                }
            }

            // A threshold of zero or less is met on every call, so the emergency branch always
            // runs.
            if ( mk_ErrorUtcTimes.Count >= mi_MinErrorsInInterval )
            {
                // The emergency can be called

                Log.Warn("Counted {0} failures in {1}. Call emergency action.", mk_ErrorUtcTimes.Count, mr_Interval);

                if ( SubActions == null )
                {
                    // No emergency action defined, we're done.
                    return true;
                }
                // Starts at true, so with no "emergency" sub-action the emergency branch still
                // reports true.
                bool lb_Result = true;
                foreach (IAction lk_Action in SubActions)
                {
                    if ( lk_Action.ActionAlias == "emergency" )
                    {
                        lb_Result &= lk_Action.Execute();
                    }
                }
                return lb_Result;
            }
            // No emergency

            if (SubActions == null)
            {
                // No error action defined.
                return false;
            }

            // Every non-emergency action runs because |= does not short-circuit; if there is none,
            // the result is false.
            bool lb_ResultAccu = false;
            foreach (IAction lk_Action in SubActions)
            {
                if (lk_Action.ActionAlias != "emergency")
                {
                    lb_ResultAccu |= lk_Action.Execute();
                }
            }
            return lb_ResultAccu;
        }

        /// <summary>
        /// Both keys are required and must parse as integers; IntervalInSecs becomes a TimeSpan in
        /// whole seconds.
        /// </summary>
        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            //
            // Get and check arguments
            string ls_MinErrorsInInterval;
            if (!ak_Arguments.TryGetValue("MinErrorsInInterval", out ls_MinErrorsInInterval))
            {
                throw new ArgumentException("Argument \"MinErrorsInInterval\" missing.");
            }
            int li_MinErrorsInInterval;
            if (!int.TryParse(ls_MinErrorsInInterval, out li_MinErrorsInInterval))
            {
                throw new ArgumentException("Could not parse argument \"MinErrorsInInterval\" as integer. Argument was: " + ls_MinErrorsInInterval);
            }
            
            string ls_IntervalInSecs;
            if (!ak_Arguments.TryGetValue("IntervalInSecs", out ls_IntervalInSecs))
            {
                throw new ArgumentException("Argument \"IntervalInSecs\" missing.");
            }
            int li_IntervalInSecs;
            if (!int.TryParse(ls_IntervalInSecs, out li_IntervalInSecs))
            {
                throw new ArgumentException("Could not parse argument \"IntervalInSecs\" as integer. Argument was: " + ls_IntervalInSecs);
            }

            //
            // Load into object
            Initialize(ak_Arguments, li_MinErrorsInInterval, TimeSpan.FromSeconds(li_IntervalInSecs));
        }
    } // class k_EmergencyAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
