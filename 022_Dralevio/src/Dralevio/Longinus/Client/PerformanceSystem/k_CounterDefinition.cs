using System;
using System.Globalization;

namespace Dralevio.Longinus.Client.PerformanceSystem;

public class k_CounterDefinition : ICounterDefinition
{
  public k_CounterDefinition(string categoryName, string counterName, string instanceName, TimeSpan queryInterval)
  {
    CategoryName = categoryName;
    CounterName = counterName;
    InstanceName = instanceName;
    QueryInterval = queryInterval;
  }

  public string CategoryName { get; }

  public string CounterName { get; }

  public string InstanceName { get; }

  public TimeSpan QueryInterval { get; }

  /// <summary>
  /// Whether the instance name stands for a monitored application, given by its hook id (its position in the app tracker).
  /// </summary>
  public static bool IsMonitoredAppInstanceName(string instanceName, out int hookId)
  {
    return int.TryParse(instanceName, NumberStyles.None, CultureInfo.InvariantCulture, out hookId);
  }

  /// <summary>The same counter for another instance.</summary>
  public static ICounterDefinition CloneInstance(ICounterDefinition counterDefinition, string instanceName)
  {
    return new k_CounterDefinition(counterDefinition.CategoryName, counterDefinition.CounterName, instanceName, counterDefinition.QueryInterval);
  }
}
