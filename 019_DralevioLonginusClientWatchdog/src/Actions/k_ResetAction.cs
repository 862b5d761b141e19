/*
 * Failure action that counts how often it runs within a sliding time window and restarts the
 * computer through IOsHelper once the count reaches a threshold. Below the threshold it runs its
 * sub-actions except those aliased "emergency". At the threshold it raises OnReset, runs only the
 * "emergency" sub-actions and then requests the restart. The error timestamps persist in the
 * instance across calls and are not cleared when a restart is requested.
 */
using System;
using System.Collections.Generic;
using Microsoft;
using Dralevio.Framework.Diagnostic;
using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_ResetAction : k_ActionBase
    {
        private static readonly ILogger Log;

        public static string ms_ActionId;

        private int mi_MinErrorsInInterval;

        private TimeSpan mr_Interval;

        /// <summary>
        /// Times of each Execute call, oldest first, so pruning can stop at the first entry inside
        /// the window.
        /// </summary>
        private readonly List<DateTime> mk_ErrorUtcTimes = new List<DateTime>();

        private readonly IOsHelper osHelper;

        public k_ResetAction(IOsHelper osHelper)
        {
            Requires.NotNull(osHelper, nameof(osHelper));
            this.osHelper = osHelper;
        }
        public event Action<k_ActionBase> OnReset;


        public void Initialize(IDictionary<string, string> ak_Arguments, int ai_MinErrorsInInterval, TimeSpan ar_Interval)
        {
            base.Initialize(ak_Arguments);
            mi_MinErrorsInInterval = ai_MinErrorsInInterval;
            mr_Interval = ar_Interval;
            IsInitialized = true;
        }

        public override bool Execute()
        {
            DateTime r_Now = DateTime.UtcNow;
            mk_ErrorUtcTimes.Add(r_Now);

            // Pruning runs only once enough entries exist; with MinErrorsInInterval 0 or less,
            // every call reaches the reset branch.
            if (mk_ErrorUtcTimes.Count >= mi_MinErrorsInInterval)
            {
                DateTime r_Min = r_Now.Subtract(mr_Interval);

                // Example with 3 errors in 60 s: calls at t0, t50 and t100 drop t0, which is older
                // than t40, and leave 2, so there is no reset. Calls at t0, t10 and t20 keep all 3
                // and reset.
                while (mk_ErrorUtcTimes.Count > 0 && mk_ErrorUtcTimes[0] < r_Min)
                    mk_ErrorUtcTimes.RemoveAt(0);
            }

            if (mk_ErrorUtcTimes.Count >= mi_MinErrorsInInterval)
            {
                Log.Warn($"ResetAction counted {mk_ErrorUtcTimes.Count} failures in {mr_Interval}. Restarting computer.");
                if (OnReset != null)
                    OnReset(this);
                if (SubActions == null)
                {
                    osHelper.Restart();
                    return true;
                }
                bool b_FoundFailure = true;
                // &= does not short-circuit, so every emergency sub-action runs, and the result is
                // true only if all of them returned true.
                foreach (IAction lk_Action in SubActions)
                    if (lk_Action.ActionAlias == "emergency")
                        b_FoundFailure &= lk_Action.Execute();
                osHelper.Restart();
                return b_FoundFailure;
            }

            if (SubActions == null)
                return false;

            bool b_FailureFound = false;
            // |= likewise runs every other sub-action; the result is true if any of them returned
            // true.
            foreach (IAction r_Action in SubActions)
                if (r_Action.ActionAlias != "emergency")
                    b_FailureFound |= r_Action.Execute();


            return b_FailureFound;
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            if (!ak_Arguments.TryGetValue("MinErrorsInInterval", out var ls_MinErrorsInInterval))
                throw new ArgumentException("Argument \"MinErrorsInInterval\" missing.");

            if (!int.TryParse(ls_MinErrorsInInterval, out var li_MinErrorsInInterval))
                throw new ArgumentException($"Could not parse argument \"MinErrorsInInterval\" as integer. Argument was: {ls_MinErrorsInInterval}");

            if (!ak_Arguments.TryGetValue("IntervalInSecs", out var ls_Interval))
                throw new ArgumentException("Argument \"IntervalInSecs\" missing.");

            if (!int.TryParse(ls_Interval, out var li_Interval))
                throw new ArgumentException($"Could not parse argument \"IntervalInSecs\" as integer. Argument was: {ls_Interval}");

            Initialize(ak_Arguments, li_MinErrorsInInterval, TimeSpan.FromSeconds(li_Interval));
        }

        static k_ResetAction()
        {
            Log = Dralevio.Framework.Diagnostic.LoggerFactory.Default.Create("Watchdog.Reset");
            ms_ActionId = "Reset";
        }
    }
}
