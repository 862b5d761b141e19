using Dralevio.Longinus.Client.PerformanceSystem;

namespace GarmeVan.Remote.Client;

/// <summary>
/// Creates the counters of the performance monitor on the host.
/// </summary>
public interface IPerformanceCounterHelper
{
  void CloseSharedResources();

  k_CounterBase CreateCounter(long refValue, ICounterDefinition counterDef);

  /// <summary>The definitions a definition stands for on this host (none where its category is missing).</summary>
  ICounterDefinition[] ExpandCounterDefinition(ICounterDefinition counterDef);
}
