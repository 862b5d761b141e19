using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using GarmeVan.Remote.Client;

namespace Dralevio.Longinus.Client.PerformanceSystem;

/// <summary>
/// Reads the configured counters on the host (through IPerformanceCounterHelper), each at its query interval, and keeps
/// the last samples of each.
/// </summary>
public class k_PerformanceMonitor : IPerformanceMonitor, IDisposable
{
  private const int MaxSamplesPerCounter = 100;

  private sealed class k_Sample : ICounterSample
  {
    public DateTime TimeStampUtc { get; init; }

    public float Value { get; init; }
  }

  private sealed class k_Data : ICounterData
  {
    internal readonly List<ICounterSample> Samples = new List<ICounterSample>();
    internal k_CounterBase Counter;
    internal Timer Timer;

    public ICounterDefinition Definition => Counter.CounterDefinition;

    public IEnumerable<ICounterSample> Data
    {
      get
      {
        lock (Samples)
          return Samples.ToArray();
      }
    }
  }

  private readonly IPerformanceCounterHelper mk_Helper;
  private readonly object mk_Sync = new object();
  private ICounterDefinition[] mk_Counters = Array.Empty<ICounterDefinition>();
  private List<k_Data> mk_Data = new List<k_Data>();
  private long ml_NextId;

  public k_PerformanceMonitor(IPerformanceCounterHelper helper)
  {
    mk_Helper = helper;
  }

  public event Action<ICounterDefinition, ICounterSample> SampleAdded;

  public ICounterDefinition[] Counters
  {
    get => mk_Counters;
    set
    {
      lock (mk_Sync)
      {
        Stop();
        mk_Counters = value ?? Array.Empty<ICounterDefinition>();
        foreach (var lk_Definition in mk_Counters.SelectMany(mk_Helper.ExpandCounterDefinition))
        {
          var lk_Data = new k_Data { Counter = mk_Helper.CreateCounter(ml_NextId++, lk_Definition) };
          var lr_Interval = lk_Definition.QueryInterval > TimeSpan.Zero ? lk_Definition.QueryInterval : TimeSpan.FromSeconds(1);
          lk_Data.Timer = new Timer(_ => Read(lk_Data), null, TimeSpan.Zero, lr_Interval);
          mk_Data.Add(lk_Data);
        }
      }
    }
  }

  public IEnumerable<ICounterData> GetCounterData()
  {
    lock (mk_Sync)
      return mk_Data.ToArray();
  }

  public void Dispose()
  {
    lock (mk_Sync)
      Stop();
    mk_Helper.CloseSharedResources();
  }

  private void Read(k_Data ak_Data)
  {
    k_Sample lk_Sample;
    lock (ak_Data)
    {
      try
      {
        if (!ak_Data.Counter.IsInitialized)
          ak_Data.Counter.Initialize();
        lk_Sample = new k_Sample { TimeStampUtc = DateTime.UtcNow, Value = ak_Data.Counter.NextValue() };
      }
      catch (Exception)
      {
        return; // the counter is not available on this host (yet)
      }
    }
    lock (ak_Data.Samples)
    {
      ak_Data.Samples.Add(lk_Sample);
      if (ak_Data.Samples.Count > MaxSamplesPerCounter)
        ak_Data.Samples.RemoveAt(0);
    }
    SampleAdded?.Invoke(ak_Data.Definition, lk_Sample);
  }

  private void Stop()
  {
    foreach (var lk_Data in mk_Data)
    {
      lk_Data.Timer.Dispose();
      lk_Data.Counter.Dispose();
    }
    mk_Data = new List<k_Data>();
  }
}
