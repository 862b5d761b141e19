/*
 * Publishes the totals gathered by the base class into a custom single-instance performance
 * counter category. The category has three counters: the summed working set, and the summed
 * processor time as a raw fraction over a fixed base. CreatePerformanceCounterCategory must have
 * created the category before an instance writes to it, and RemovePerformanceCounterCategory
 * deletes it. Each gathered sample overwrites the raw values, and stopping resets them to zero.
 */
namespace GarmeVan.Common
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    /// <remarks>
    /// Stops/Starts
    /// </remarks>
    public class ProcessPerformanceCounterAggregator : ProcessPerformanceCounterAggregatorBase
    {
        protected const string PFC_ProcessorTimeBase = "% Processor Time Base";

        private readonly string _performanceCounterCategoryName;

        public ProcessPerformanceCounterAggregator(string performanceCounterCategoryName, string[] processNames, int updateTimeInMs)
            : base(processNames, updateTimeInMs)
        {
            _performanceCounterCategoryName = performanceCounterCategoryName;
        }

        public static void CreatePerformanceCounterCategory(string performanceCounterCategoryName, bool forceRecreation = false)
        {
            var counterCreationDataCollection = new CounterCreationDataCollection();
            // The processor-time counter is a RawFraction that is shown as its raw value divided
            // by the RawBase counter times 100, and the RawBase entry must directly follow it in
            // the collection.
            counterCreationDataCollection.Add(new CounterCreationData { CounterType = PerformanceCounterType.NumberOfItems64, CounterName = PFC_WorkingSet });
            counterCreationDataCollection.Add(new CounterCreationData { CounterType = PerformanceCounterType.RawFraction, CounterName = PFC_ProcessorTime });
            counterCreationDataCollection.Add(new CounterCreationData { CounterType = PerformanceCounterType.RawBase, CounterName = PFC_ProcessorTimeBase });

            // An existing category is left as it is unless forceRecreation is set; in that case it
            // is deleted and created again with the current counter set.
            if (PerformanceCounterCategory.Exists(performanceCounterCategoryName))
            {
                if (forceRecreation)
                {
                    PerformanceCounterCategory.Delete(performanceCounterCategoryName);
                }
                else
                {
                    return;
                }
            }

            PerformanceCounterCategory.Create(performanceCounterCategoryName, "",
                PerformanceCounterCategoryType.SingleInstance,
                counterCreationDataCollection);
        }

        public static void RemovePerformanceCounterCategory(string performanceCounterCategoryName)
        {
            if (PerformanceCounterCategory.Exists(performanceCounterCategoryName))
            {
                PerformanceCounterCategory.Delete(performanceCounterCategoryName);
            }
        }

        protected override void OnPerformanceDataGathered(ProcessPerformanceValues processPerformanceValues)
        {
            using (var workingSetCounter = new PerformanceCounter(_performanceCounterCategoryName, PFC_WorkingSet, false))
            using (var processorTimeCounter = new PerformanceCounter(_performanceCounterCategoryName, PFC_ProcessorTime, false))
            using (var processorBaseCounter = new PerformanceCounter(_performanceCounterCategoryName, PFC_ProcessorTimeBase, false))
            {
                workingSetCounter.RawValue = processPerformanceValues.WorkingSet;
                // ProcessorTime is a sum of per-process fractions of one core. For example, two
                // processes each at 50% of a core on 4 cores give 0.5 + 0.5 = 1.0, so raw = 1.0 *
                // 100 / 4 = 25 over base 100, shown as 25% of the whole machine.
                processorTimeCounter.RawValue = (long)(processPerformanceValues.ProcessorTime * 100 / Environment.ProcessorCount);
                processorBaseCounter.RawValue = 100;
            }
        }

        protected override void OnStopped()
        {
            base.OnStopped();

            // Any failure while resetting, such as the category no longer existing, is swallowed
            // so that stopping still completes.
            try
            {
                using (var workingSetCounter = new PerformanceCounter(_performanceCounterCategoryName, PFC_WorkingSet, false))
                using (var processorTimeCounter = new PerformanceCounter(_performanceCounterCategoryName, PFC_ProcessorTime, false))
                using (var processorBaseCounter = new PerformanceCounter(_performanceCounterCategoryName, PFC_ProcessorTimeBase, false))
                {
                    workingSetCounter.RawValue = 0;
                    processorTimeCounter.RawValue = 0;
                    processorBaseCounter.RawValue = 100;
                }
            }
            catch
            {
            }
        }

    }
}
