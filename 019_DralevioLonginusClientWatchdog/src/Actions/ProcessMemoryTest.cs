/*
 * Test action that returns false once its rule's processes stay at or above a working-set memory
 * limit for long enough. The string-argument Initialize parses the limit and a minimum duration,
 * then hands them to the typed Initialize, which validates and stores them. Each Execute call
 * refreshes the processes and counts consecutive over-limit passes, stamping the time of the first
 * one. False comes only after at least two such passes spanning the minimum duration, and the
 * count then starts over.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using NLog;

namespace Dralevio.Longinus.Client.Watchdog.Actions
{
    internal class ProcessMemoryTest : k_ActionBase
    {
        public static string actionId = "ProcessMemoryTest";

        private static readonly Logger Log = LogManager.GetLogger("Watchdog.ProcessMemoryTest");
        /// <summary>
        /// Limit in bytes, compared against Process.WorkingSet64; the typed Initialize rejects zero
        /// or negative values.
        /// </summary>
        private long memoryWorkingSetMaxLimit;
        private int overMaxLimitCount;
        /// <summary>
        /// Stamped on the first pass of an over-limit streak, not on a pass below the limit.
        /// </summary>
        private DateTime lastUnderMaxLimitUtc;
        private TimeSpan minDuration;

        public void Initialize(IDictionary<string, string> arguments, long memoryWorkingSetMaxLimit, TimeSpan minDuration)
        {
            if (memoryWorkingSetMaxLimit <= 0)
                throw new ArgumentOutOfRangeException("memoryWorkingSetMaxLimit");
            base.Initialize(arguments);
            this.memoryWorkingSetMaxLimit = memoryWorkingSetMaxLimit;
            this.minDuration = minDuration;
            IsInitialized = true;
        }

        public override bool Execute()
        {
            if (Rule.ProcessCount == 0)
                return true;
            int processesExceedingLimitCount = 0;
            foreach (var process in Rule.Processes)
            {
                try
                {
                    process.Refresh();
                    // One process below the limit ends the streak and passes the test, so false
                    // needs every readable process to be over the limit.
                    if (process.WorkingSet64 < memoryWorkingSetMaxLimit)
                    {
                        overMaxLimitCount = 0;
                        return true;
                    }

                    ++processesExceedingLimitCount;
                }
                catch (Exception ex)
                {
                    // A process that cannot be refreshed or read is skipped; if no process could
                    // be read, the count stays 0 and the test passes.
                    Log.Trace(ex, "Exception: {0}.", ex.Message);
                }
            }

            if (processesExceedingLimitCount == 0)
                return true;
            int loopOverMaxLimitCount = overMaxLimitCount++;
            if (loopOverMaxLimitCount == 0)
                lastUnderMaxLimitUtc = DateTime.UtcNow;
            // Example with MinDurationInSecs 60 and a pass every 30 s: at t0 the count becomes 1
            // and t0 is stamped; at t30 the count is 2 but t0+60 > t30; at t60 the sum is no
            // longer greater, so the test returns false.
            if (overMaxLimitCount < 2 || lastUnderMaxLimitUtc + minDuration > DateTime.UtcNow)
                return true;
            Log.Trace("Found exeeding memory usage in rule \"{0}\" during {1} tries since {2} UTC", SafeRuleName, overMaxLimitCount, lastUnderMaxLimitUtc);
            overMaxLimitCount = 0;
            return false;
        }

        public override void Initialize(IDictionary<string, string> arguments)
        {
            if (arguments == null)
                throw new ArgumentNullException("arguments");
            int minDurationInSecs;
            long memoryWorkingSetMaxLimit;

            if (!arguments.TryGetValue("MinDurationInSecs", out var durationAsString))
                throw new ArgumentException("Could not find MinDurationInSecs");
            if (!int.TryParse(durationAsString, out minDurationInSecs))
                throw new ArgumentException("Could not parse \"MinDurationInSecs\" as integer. Value is \"" + durationAsString + '"');

            if (!arguments.TryGetValue("MemoryWorkingSetMaxLimit", out durationAsString))
                throw new ArgumentException("Could not find MemoryWorkingSetMaxLimit");
            if (!long.TryParse(durationAsString, out memoryWorkingSetMaxLimit))
                throw new ArgumentException("Could not parse \"MemoryWorkingSetMaxLimit\" as integer. Value is \"" + durationAsString + '"');
            Initialize(arguments, memoryWorkingSetMaxLimit, TimeSpan.FromSeconds(minDurationInSecs));
        }
    }
}
