/*
 * Keeps the timestamps of the latest MaxLoad+1 events in a list used as a ring buffer. The list
 * grows until it reaches capacity. After that, mi_NextIndex points at the oldest entry, and each new
 * event overwrites it. The limiter is overloaded when the buffer is full and the oldest stored
 * event is no older than Span, which means more than MaxLoad events fell inside the window.
 */
using System;
using System.Collections.Generic;

namespace Dralevio.Common.Diagnostics
{
  /// <summary>
  /// Absolute limiter of total count in a given time span, please note that memory consumption may be high, as memory usage is
  /// proportional to count value.
  /// </summary>
  public class k_DiscreteIntLoadLimiter : IWorkLoadLimiter<int>
  {
    private readonly TimeSpan mr_Span;
    private readonly List<DateTime> mk_EventTimes;
    /// <summary>
    /// Once the list is full, this is both the index of the oldest timestamp and the next slot to
    /// overwrite. Before then it stays 0.
    /// </summary>
    private Int32 mi_NextIndex;

    /// <summary>
    /// Constructor to set up work load meter
    /// </summary>
    /// <param name="ai_MaxLoad">Maximum work load allowed</param>
    /// <param name="ar_Span">Time span for all the work</param>
    public k_DiscreteIntLoadLimiter(Int32 ai_MaxLoad, TimeSpan ar_Span)
    {
      mr_Span = ar_Span;
      // One slot beyond the limit holds the event that breaks it; for example, a MaxLoad of 3
      // gives 4 slots. The capacity is the only record of the limit, as MaxLoad reads it back.
      mk_EventTimes = new List<DateTime>(ai_MaxLoad + 1);
      mi_NextIndex = 0;
    }

    /// <summary>
    /// Time span of observation window
    /// </summary>
    public TimeSpan Span
    {
      get
      {
        return mr_Span;
      }
    }

    /// <summary>
    /// Maximum allowed work load that should not be exceeded during observation time span. Returned type is specified by generic parameter. It may be
    /// convenient to use internal integer tick value to avoid conversions between double and internal representation when making comparisons
    /// </summary>
    public int MaxLoad
    {
      get
      {
        return mk_EventTimes.Capacity - 1;
      }
    }

    /// <summary>
    /// Gets the time of last load
    /// </summary>
    public DateTime LastLoadTime
    {
      get
      {
        if (mk_EventTimes.Count == 0)
        {
          return DateTime.MinValue;
        }
        // Before the buffer fills, the newest timestamp is simply the last one appended.
        if (mk_EventTimes.Count < mk_EventTimes.Capacity)
        {
          return mk_EventTimes[mk_EventTimes.Count - 1];
        }
        // Once full, the newest entry sits just before the oldest one, wrapping to the end of the
        // list when mi_NextIndex is 0.
        return mk_EventTimes[mi_NextIndex > 0 ? mi_NextIndex - 1 : mk_EventTimes.Count - 1];
      }
    }

    
    /// <summary>
    /// Resets balance to 0
    /// </summary>
    public void Reset()
    {
      mk_EventTimes.Clear();
      mi_NextIndex = 0;
    }
    
    
    /// <summary>
    /// Gets the load balance 
    /// </summary>
    /// <returns>Load balance, 0 if no load has been performed</returns>
    public Int32 GetLoadBalance(DateTime ar_Time)
    {
      var li_MaxLoad = MaxLoad;
      var lf_Ratio = GetLoadRatio(ar_Time);
      if (!Single.IsPositiveInfinity(lf_Ratio))
      {
        // The ratio is scaled by MaxLoad and truncated. The infinite ratio is mapped to
        // Int32.MaxValue instead of being cast.
        return (Int32) (li_MaxLoad * lf_Ratio);
      }
      return Int32.MaxValue;
    }

    /// <summary>
    /// Gets the relative load ratio, where 0 is no load, 1.0 is full load, or higher value is overload
    /// </summary>
    /// <returns>load load, 0 if no load has been performed</returns>
    public Single GetLoadRatio(DateTime ar_Time)
    {
      if (mk_EventTimes.Count == 0)
      {
        return 0.0f;
      }
      if (mk_EventTimes.Count != mk_EventTimes.Capacity)
      {
        // Partial fill: the ratio is count over limit. For example, 2 events with MaxLoad 4 give
        // 0.5.
        return (Single)mk_EventTimes.Count / MaxLoad;
      }
      // Once the buffer is full, mi_NextIndex points at the oldest event. A query at exactly
      // that entry's time returns infinity, and this check runs after the fill test.
      var lr_Diff = ar_Time - mk_EventTimes[mi_NextIndex];
      if (lr_Diff.Ticks == 0L)
      {
        return Single.PositiveInfinity;
      }
      // Full buffer: the ratio is Span over the age of the oldest event. With Span 10 s, an oldest
      // event 5 s old gives 2.0, and one 20 s old gives 0.5.
      return (Single)mr_Span.Ticks / lr_Diff.Ticks;
    }

    /// <summary>
    /// Returns true if this work load is higher than maximum allowed work load
    /// </summary>
    public bool GetOverloaded(DateTime ar_Time)
    {
      // For example, with MaxLoad 3 and Span 10 s, four events within the last 10 s mean overload,
      // and the fifth event pushes out the oldest.
      return mk_EventTimes.Count == mk_EventTimes.Capacity && ar_Time - mk_EventTimes[mi_NextIndex] <= mr_Span;
    }


    /// <summary>
    /// Adds specified work energy level
    /// </summary>
    /// <param name="ai_Count">Number of jobs</param>
    /// <exception cref="k_WorkLoadException">Thrown if work load has been exceeded</exception>
    public void Load(Int32 ai_Count, DateTime ar_Time)
    {
      if (!TryLoad(ai_Count, ar_Time))
      {
        // MaxLoad+1 is reported because that is how many events lie inside the window whenever the
        // limiter is overloaded.
        throw new k_WorkLoadException<Int32>(this, MaxLoad + 1, MaxLoad);
      }
    }

    /// <summary>
    /// Tries to load a number of jobs
    /// </summary>
    /// <param name="ai_Count">Number of jobs</param>
    /// <returns>True if not overloaded, false if overloaded</returns>
    public bool TryLoad(Int32 ai_Count, DateTime ar_Time)
    {
      // The loop records no timestamp when ai_Count is 0 or negative. A count
      // larger than the capacity wraps the ring repeatedly and leaves it filled with ar_Time.
      while (ai_Count-- > 0)
      {
        if (mk_EventTimes.Count < mk_EventTimes.Capacity)
        {
          mk_EventTimes.Add(ar_Time);
        }
        else
        {
          mk_EventTimes[mi_NextIndex++] = ar_Time;
          if (mi_NextIndex >= mk_EventTimes.Capacity)
          {
            mi_NextIndex = 0;
          }
        }
      }
      // The check runs after recording, so events from a rejected call stay in the buffer.
      return !GetOverloaded(ar_Time);
    }
  }
}
