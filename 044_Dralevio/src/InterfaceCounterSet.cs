/*
 * Exposes one or more Windows performance counters as a single summed counter value. Initialize
 * builds the counter array from the definition's category, counter and instance names and primes
 * it with a first read. NextValue adds up the current reading of every counter in the array. Close
 * disposes and clears the array, which also makes IsInitialized false.
 */
using Dralevio.Longinus.Client.PerformanceSystem;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

internal sealed class InterfaceCounterSet : k_CounterBase
{
    private PerformanceCounter[] _performanceCounters;

    public InterfaceCounterSet(long id, ICounterDefinition counterDefinition)
        : base(id, counterDefinition)
    {
    }

    public IEnumerable<PerformanceCounter> GetCounters()
    {
        return _performanceCounters;
    }

    public override bool IsInitialized => _performanceCounters != null;

    public override void Initialize()
    {
        try
        {
            // Disposes counters from an earlier Initialize, so calling it again does not leak
            // them.
            Close();

            if (CounterDefinition.InstanceName == "")
            {
                var categoryDef = new PerformanceCounterCategory(CounterDefinition.CategoryName);
                // With no instance named, a single-instance category gets one counter, while a
                // multi-instance category gets one counter per instance present right now; for
                // example, three instances give a three-element array.
                if (categoryDef.CategoryType != PerformanceCounterCategoryType.MultiInstance)
                    _performanceCounters = new[] { new PerformanceCounter(CounterDefinition.CategoryName, CounterDefinition.CounterName, true) };

                else
                {
                    var instanceNames = categoryDef.GetInstanceNames();
                    _performanceCounters = new PerformanceCounter[instanceNames.Length];
                    for (var i = 0; i < instanceNames.Length; i++)
                        _performanceCounters[i] = new PerformanceCounter(CounterDefinition.CategoryName, CounterDefinition.CounterName, instanceNames[i], true);
                }
            }
            else
                _performanceCounters = new[] { new PerformanceCounter(CounterDefinition.CategoryName, CounterDefinition.CounterName, CounterDefinition.InstanceName, true) };

            // The first read primes calculated counters with a baseline; if this or any earlier
            // step throws, the catch disposes whatever was built and rethrows.
            NextValue();
        }
        catch
        {
            Close();
            throw;
        }
    }


    public override float NextValue()
    {
        // Example: instance readings 10, 20 and 5 give 35, and an empty array from a category with
        // no instances gives 0.
        return _performanceCounters.Sum(cnt => cnt.NextValue());
    }

    public override void Dispose()
    {
        Close();
        base.Dispose();
    }

    private void Close()
    {
        if (_performanceCounters != null)
            foreach (var counter in _performanceCounters)
                counter?.Dispose();

        _performanceCounters = null;
    }
}
