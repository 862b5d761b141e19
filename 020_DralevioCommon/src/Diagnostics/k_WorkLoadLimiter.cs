/*
 * Leaky-bucket limiter with a double balance. The balance drains at MaxLoad per Span, measured in
 * milliseconds, and never falls below 0. Every method, including the queries, first calls
 * UpdateTime, so each call applies the drain and moves LastLoadTime to the given time. Span is not
 * stored but rebuilt from the limit and the rate.
 */
using System;

namespace Dralevio.Common.Diagnostics
{
  /// <summary>
  /// Time span based load meter used to limit the number of tasks completed over a given time span. This is the slowest but most accurate object
  /// for tracking permitted work load over time span.
  /// </summary>
  public class k_WorkLoadLimiter : IWorkLoadLimiter<int>
  {
    private DateTime mr_LastLoadTime;
    private double md_LoadBalance;
    private readonly double md_MaxLoad;
    /// <summary>
    /// The drain per millisecond; for example, 100 per 10 s gives 0.01.
    /// </summary>
    private readonly double md_MaxRateMs;

    /// <summary>
    /// Constructor to set up work load meter
    /// </summary>
    /// <param name="ai_Max">Maximum work load allower</param>
    /// <param name="ar_Span">Time span for all the work</param>
    public k_WorkLoadLimiter(int ai_Max, TimeSpan ar_Span)
    {
      md_MaxLoad = ai_Max;
      md_MaxRateMs = md_MaxLoad/ar_Span.TotalMilliseconds;
      Reset();
    }
    
    /// <summary>
    /// Updates the time for computing time span for load balancing
    /// </summary>
    protected void UpdateTime(DateTime ar_UpdateTime)
    {
      TimeSpan lr_Elapsed = ar_UpdateTime - mr_LastLoadTime;
      // With a rate of 0.01/ms, a balance of 50 drops to 30 after 2 s.
      md_LoadBalance -= lr_Elapsed.TotalMilliseconds * md_MaxRateMs;
      if (md_LoadBalance < 0)
      {
        // Flooring at zero stops idle time from banking credit, so a burst after a long pause is
        // still capped at MaxLoad.
        md_LoadBalance = 0;
      }
      // Reads move this time too, so LastLoadTime reflects the last call of any kind, not only the
      // last load.
      mr_LastLoadTime = ar_UpdateTime;
    }

    #region properties

    /// <summary>
    /// Time span of observation window
    /// </summary>
    public TimeSpan Span
    {
      get
      {
        // Rebuilt as limit divided by rate, so floating-point rounding can make it differ slightly
        // from the span given to the constructor.
        return TimeSpan.FromMilliseconds(md_MaxLoad / md_MaxRateMs);
      }
    }

    /// <summary>
    /// Maximum allowed work load that should not be exceeded during observation time span. Returned type is matched to original limit
    /// upon initialization
    /// </summary>
    public int MaxLoad
    {
      get
      {
        return (int)md_MaxLoad;
      }
    }

    /// <summary>
    /// Gets the time of last load
    /// </summary>
    public DateTime LastLoadTime
    {
      get
      {
        return mr_LastLoadTime;
      }
    }


    /// <summary>
    /// Resets balance to 0
    /// </summary>
    public void Reset()
    {
      md_LoadBalance = 0;
      mr_LastLoadTime = DateTime.MinValue;
    }
    #endregion


    #region overloads
    
    /// <summary>
    /// Gets the load balance in same format as the last increments were provided with, positive value is overloaded, negative value is not overloaded
    /// </summary>
    /// <returns>Load balance, 0 if no load has been performed</returns>
    public int GetLoadBalance(DateTime ar_Time)
    {
      UpdateTime(ar_Time);
      return (int)md_LoadBalance;
    }

    /// <summary>
    /// Gets the relative load ratio, where 0 is no load, 1.0 is full load, or higher value is overload
    /// </summary>
    /// <returns>load load, 0 if no load has been performed</returns>
    public float GetLoadRatio(DateTime ar_Time)
    {
      UpdateTime(ar_Time);
      return (float) (md_LoadBalance / md_MaxLoad);
    }

    /// <summary>
    /// Returns true if this work load is higher than maximum allowed work load, false if, if lower.
    /// </summary>
    public bool GetOverloaded(DateTime ar_Time)
    {
      UpdateTime(ar_Time);
      // Overload means strictly above the limit, so a balance equal to MaxLoad still passes.
      return md_LoadBalance > MaxLoad;
    }


    /// <summary>
    /// Adds specified work energy level
    /// </summary>
    /// <param name="ai_Count">Number of jobs</param>
    /// <exception cref="k_WorkLoadException">Thrown if work load has been exceeded</exception>
    public void Load(int ai_Count, DateTime ar_Time)
    {
      if (!TryLoad(ai_Count, ar_Time))
      {
        // Reports the balance after the refused count was added.
        throw new k_WorkLoadException<int>(this, (int) md_LoadBalance, (int) md_MaxLoad);
      }
    }

    /// <summary>
    /// Tries to load a number of jobs
    /// </summary>
    /// <param name="ai_Count">Number of jobs</param>
    /// <returns>True if not overloaded, false if overloaded</returns>
    public bool TryLoad(int ai_Count, DateTime ar_Time)
    {
      UpdateTime(ar_Time);
      // The count is added before the check, so rejected work stays in the balance. For example,
      // with MaxLoad 10 and a balance of 9, TryLoad(2) gives 11 and returns false, and the balance
      // stays at 11 until it drains.
      md_LoadBalance += ai_Count;
      return md_LoadBalance <= md_MaxLoad;
    }
    
    #endregion
  }
}
