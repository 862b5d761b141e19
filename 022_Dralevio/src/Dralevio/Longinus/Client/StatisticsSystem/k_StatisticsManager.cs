using System;
using System.Collections.Generic;
using System.Linq;

using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.StatisticsSystem;

/// <summary>
/// Keeps the statistics streams of the client in memory: their definitions and the samples not yet cleared. Data for a
/// stream without definition is refused with ArgumentOutOfRangeException (IStatisticsManagerExt.AddDataNDefinition
/// defines the stream then).
/// </summary>
public class k_StatisticsManager : IStatisticsManager
{
  private sealed class k_StreamData : IStreamData
  {
    internal readonly List<(DateTime time, object value)> Samples = new List<(DateTime, object)>();

    internal k_StreamData(IStreamDefinition definition) => StreamDefinition = definition;

    public IStreamDefinition? StreamDefinition { get; }

    public IStatisticsSample<T>[]? GetData<T>()
    {
      lock (Samples)
        return Samples.Select(s => (IStatisticsSample<T>)new k_StatisticsSample<T>(s.time, (T)s.value)).ToArray();
    }
  }

  private readonly Dictionary<string, k_StreamData> mk_Streams = new Dictionary<string, k_StreamData>();

  public event Action<IStatisticsManager> SampleAdded;

  public void AddData<T>(string as_StreamName, IStatisticsSample<T> ak_Sample) => AddData(as_StreamName, new[] { ak_Sample });

  public void AddData<T>(string as_StreamName, IEnumerable<IStatisticsSample<T>> ak_Samples)
  {
    lock (mk_Streams)
    {
      if (!mk_Streams.TryGetValue(as_StreamName, out var lk_Stream))
        throw new ArgumentOutOfRangeException(nameof(as_StreamName), "The stream " + as_StreamName + " is not defined.");
      lock (lk_Stream.Samples)
        lk_Stream.Samples.AddRange(ak_Samples.Select(s => (s.UtcTimeStamp, (object)s.Value)));
    }
    SampleAdded?.Invoke(this);
  }

  public void AddDefinition(IStreamDefinition ak_StreamDefinition)
  {
    lock (mk_Streams)
      mk_Streams.Add(ak_StreamDefinition.Name, new k_StreamData(ak_StreamDefinition));
  }

  public void ClearData() => Clear(null, DateTime.MaxValue);

  public void ClearData(DateTime ar_TimeStamp) => Clear(null, ar_TimeStamp);

  public void ClearData(string as_StreamName) => Clear(as_StreamName, DateTime.MaxValue);

  public void ClearData(string as_StreamName, DateTime ar_TimeStamp) => Clear(as_StreamName, ar_TimeStamp);

  public bool ContainsDefinition(string as_StreamName)
  {
    lock (mk_Streams)
      return mk_Streams.ContainsKey(as_StreamName);
  }

  public IEnumerable<IStreamData> GetData()
  {
    lock (mk_Streams)
      return mk_Streams.Values.ToArray();
  }

  public IStreamData GetData(string as_StreamName)
  {
    lock (mk_Streams)
      return mk_Streams.TryGetValue(as_StreamName, out var lk_Stream) ? lk_Stream : null;
  }

  public IEnumerable<IStreamDefinition> GetDefinitions()
  {
    lock (mk_Streams)
      return mk_Streams.Values.Select(s => s.StreamDefinition).ToArray();
  }

  public bool RemoveDefiniton(string as_StreamName)
  {
    lock (mk_Streams)
      return mk_Streams.Remove(as_StreamName);
  }

  /// <summary>Removes the samples up to the time stamp, of one stream or of all.</summary>
  private void Clear(string as_StreamName, DateTime ar_TimeStamp)
  {
    lock (mk_Streams)
      foreach (var lk_Stream in mk_Streams.Where(p => as_StreamName == null || p.Key == as_StreamName).Select(p => p.Value))
        lock (lk_Stream.Samples)
          lk_Stream.Samples.RemoveAll(s => s.time <= ar_TimeStamp);
  }
}
