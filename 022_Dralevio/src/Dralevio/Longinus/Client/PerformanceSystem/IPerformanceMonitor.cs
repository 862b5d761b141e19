using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Client.PerformanceSystem;

/// <summary>
/// A performance counter to watch: category, counter, instance and how often it is read.
/// </summary>
public interface ICounterDefinition
{
  string CategoryName { get; }

  string CounterName { get; }

  string InstanceName { get; }

  TimeSpan QueryInterval { get; }
}

/// <summary>
/// One reading of a counter.
/// </summary>
public interface ICounterSample
{
  DateTime TimeStampUtc { get; }

  float Value { get; }
}

/// <summary>
/// The readings kept for one counter.
/// </summary>
public interface ICounterData
{
  ICounterDefinition Definition { get; }

  IEnumerable<ICounterSample> Data { get; }
}

/// <summary>
/// Reads the configured counters and keeps their samples.
/// </summary>
public interface IPerformanceMonitor
{
  ICounterDefinition[] Counters { get; set; }

  event Action<ICounterDefinition, ICounterSample> SampleAdded;

  IEnumerable<ICounterData> GetCounterData();
}
