using System;

namespace Dralevio.Longinus.Client.PerformanceSystem;

/// <summary>
/// A counter read on the host for a counter definition.
/// </summary>
public abstract class k_CounterBase : IDisposable
{
  protected k_CounterBase(long id, ICounterDefinition counterDefinition)
  {
    Id = id;
    CounterDefinition = counterDefinition;
  }

  public long Id { get; }

  public ICounterDefinition CounterDefinition { get; }

  public abstract bool IsInitialized { get; }

  public abstract void Initialize();

  public abstract float NextValue();

  public virtual void Dispose()
  {
  }
}
