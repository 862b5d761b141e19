/*
 * Acts as a timer that splits its sub-actions by alias. Before the trigger time, every sub-action
 * not aliased "past" runs and the results are combined with OR; after it, only the "past"
 * sub-actions run and the results are combined with AND. Initialize sets the trigger time to now
 * plus the interval, and Suspend followed by Resume keeps the remaining time rather than the
 * absolute time.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_DelayedAction : k_ActionBase
    {
        public static string ms_ActionId = "DelayedAction";
        
        DateTime mr_TriggerTime;
        TimeSpan mr_SuspendInterval;

        List<DateTime> mk_ErrorUtcTimes = new List<DateTime>();

        public k_DelayedAction()
        {
        }

        public void Initialize( IDictionary<string, string> ak_Arguments, TimeSpan ar_Interval )
        {
            base.Initialize( ak_Arguments );
            // An IntervalInSecs of 30, given at time T, sets the trigger to T plus 30 seconds.
            mr_TriggerTime = DateTime.UtcNow + ar_Interval;
            // Zero here means that a Resume with no earlier Suspend moves the trigger to the
            // moment of that Resume.
            mr_SuspendInterval = TimeSpan.FromSeconds(0);
            IsInitialized = true;
        }

        public override bool Execute()
        {
            // The comparison is strict, so a call at exactly the trigger time still takes the
            // before-trigger branch.
            if ( mr_TriggerTime < DateTime.UtcNow )
            {
                // The time has passed
                if (SubActions == null)
                {
                    // No error action defined, we're done.
                    return true;
                }
                // Starts at true, so if no sub-action is aliased "past" the result is true.
                bool lb_Result = true;
                foreach (IAction lk_Action in SubActions)
                {
                    if (lk_Action.ActionAlias == "past")
                    {
                        lb_Result &= lk_Action.Execute();
                    }
                }
                return lb_Result;
            }            
            if ( SubActions == null )
            {
                // No error action defined.
                return false;
            }

            // Starts at false and uses |=, so every non-"past" action runs; if there is none, the
            // result is false.
            bool lb_ResultAccu = false;
            foreach (IAction lk_Action in SubActions)
            {
                if (lk_Action.ActionAlias != "past")
                {
                    lb_ResultAccu |= lk_Action.Execute();
                }
            }
            return lb_ResultAccu;
        }

        public override void Initialize( IDictionary<string, string> ak_Arguments )
        {
            //
            // Get and check arguments
            string ls_Arg;
            // A missing key or a non-integer value throws before base initialization.
            if ( !ak_Arguments.TryGetValue( "IntervalInSecs", out ls_Arg ) )
            {
                throw new ArgumentException( "Argument \"IntervalInSecs\" missing." );
            }
            int li_IntervalInSecs;
            if ( !int.TryParse( ls_Arg, out li_IntervalInSecs ) )
            {
                throw new ArgumentException( "Could not parse argument \"IntervalInSecs\" as integer. Argument was: " + ls_Arg );
            }
            
            //
            // Load into object
            Initialize( ak_Arguments, TimeSpan.FromSeconds( li_IntervalInSecs ) );
        }

        public override void Suspend(TimeSpan ak_Interval)
        {
            base.Suspend(ak_Interval);
            // Stores the time still left; if the trigger has already passed this is negative and
            // Resume restores a trigger that is already due.
            mr_SuspendInterval = mr_TriggerTime - DateTime.UtcNow;
        }

        public override void Resume()
        {
            base.Resume();
            // If 20 seconds were left at Suspend, the trigger becomes 20 seconds after this
            // Resume, however long the suspension lasted.
            mr_TriggerTime = DateTime.UtcNow + mr_SuspendInterval;
        }
    } // class k_DelayedAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
