using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_KillRuleAction : k_ActionBase
    {
        public static string ms_ActionId = "KillRule";

        List<string> mk_RulesToKill;

        public override bool Execute()
        {
            if(mk_RulesToKill == null)
            {
                return true; // empty list of rules to kill
            }

            bool lb_Painful = true;

            bool lb_HasKilledStuff = false;
            bool lb_SuicideWaiting = false;
            List<IRule> lk_RulesToKill = new List<IRule>();
            
            foreach (string ls_RuleToKill in mk_RulesToKill)
            {
                foreach (IRule lr_Rule in Rule.Watchdog.Rules)
                {
                    // Find all rules to kill.
                    if (lr_Rule.Name != ls_RuleToKill)
                    {
                        continue;
                    }

                    //
                    // Check if the rule is ourself
                    if (lr_Rule == Rule)
                    {
                        // It's ourself
                        lb_SuicideWaiting = true;
                        continue;
                    }

                    // This is a rule to kill
                    lk_RulesToKill.Add(lr_Rule);
                }
            }

            // We use the private list to evade modification exceptions if the rule
            // does not exist any more and will be removed by a watchdog instance
            // executed in a different thread.
            foreach (var lr_Rule in lk_RulesToKill)
            {
                lb_HasKilledStuff |= Rule.Watchdog.RemoveRule(lr_Rule, lb_Painful);
            }

            if (lb_SuicideWaiting)
            {
                lb_HasKilledStuff |= Rule.Watchdog.RemoveRule(Rule, lb_Painful);
            }
            return lb_HasKilledStuff;
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            //
            // Get and check arguments
            List<string> lk_RulesToKill = new List<string>();

            string ls_PswRulesToKill;
            if (!ak_Arguments.TryGetValue("RulesToKill", out ls_PswRulesToKill))
            {
                throw new ArgumentException("Argument \"RulesToKill\" missing.");
            }
            string[] ls_RulesToKill = ls_PswRulesToKill.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            lk_RulesToKill.AddRange(ls_RulesToKill);
            if(lk_RulesToKill.Count > 0)
            {
                mk_RulesToKill = lk_RulesToKill;
            }

            //
            // Set initialization status to done
            IsInitialized = true;
        }
    } // class k_KillRuleAction
} // namespace Dralevio.Longinus.Client.Watchdog.Actions
