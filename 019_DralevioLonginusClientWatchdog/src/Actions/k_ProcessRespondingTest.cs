/*
 * Test action that returns false when none of its rule's processes has responded within a timeout,
 * 30 seconds by default. A pass that finds a responding process records the time and clears the
 * miss count. Passes with no responder are counted, and from the second miss on, false is returned
 * once the timeout since that recorded time has elapsed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    public class k_ProcessRespondingTest : k_ActionBase
    {
        public static string ms_ActionId = "ProcessRespondingTest";

        private static readonly Logger Log = LogManager.GetLogger("Watchdog.ProcessRespondingTest");
        private DateTime mr_LastResponseUtc;
        private int mi_TimeoutSecs = 30;
        private int mi_NoResponseCount;

        public void Initialize(IDictionary<string, string> ak_Arguments, int? ai_TimeoutSecs)
        {
            base.Initialize(ak_Arguments);
            if (ai_TimeoutSecs != null)
                mi_TimeoutSecs = ai_TimeoutSecs.Value;
            IsInitialized = true;
        }

        public override bool Execute()
        {
            // With zero processes the loop is skipped and the pass counts as a miss.
            foreach (Process process in Rule.Processes)
            {
                if (!process.Responding)
                    continue;

                mr_LastResponseUtc = DateTime.UtcNow;
                mi_NoResponseCount = 0;
                return true;
            }

            ++mi_NoResponseCount;
            // mr_LastResponseUtc stays DateTime.MinValue until a response is seen, so in that case
            // the second miss fails. Example with a 30 s timeout, a pass every 10 s and the last
            // response at t0: t10 and t20 pass, t30 fails. The count is not reset on failure, so
            // later passes keep failing until a process responds.
            if (mi_NoResponseCount < 2 
                || mr_LastResponseUtc.AddSeconds(mi_TimeoutSecs) > DateTime.UtcNow)
                return true;
            Log.Trace("Did not find any responding process in rule \"{0}\" during {1} tries since {2} UTC", SafeRuleName, mi_NoResponseCount, mr_LastResponseUtc);
            return false;
        }

        public override void Initialize(IDictionary<string, string> ak_Arguments)
        {
            int? lk_TimeoutSecs = null;
            string ls_TimeoutSecs;
            // TimeoutSecs is optional, and a null dictionary skips the lookup; both cases keep the
            // 30-second default.
            if (ak_Arguments != null && ak_Arguments.TryGetValue("TimeoutSecs", out ls_TimeoutSecs))
            {
                int li_TimeoutSecs;
                if (!int.TryParse(ls_TimeoutSecs, out li_TimeoutSecs))
                    throw new ArgumentException("Could not parse \"TimeoutSecs\" as integer. TimeoutSecs is \"" + ls_TimeoutSecs + "\"");
                lk_TimeoutSecs = li_TimeoutSecs;
            }
            Initialize(ak_Arguments, lk_TimeoutSecs);
        }
    }
}
