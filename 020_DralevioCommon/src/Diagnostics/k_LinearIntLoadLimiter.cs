/*
 * Tracks a single float balance that starts at 0 and drains linearly at MaxLoad per Span. Each
 * TryLoad first subtracts what drained since the last load, then adds its count. A positive
 * balance means overload; zero or below leaves headroom. Only TryLoad and Reset store anything.
 * The query methods compute the drain for their given time without changing state.
 */
using System;

namespace Dralevio.Common.Diagnostics
{
  /// <summary>
  /// This will limit the number of job performed taking into account work load and expiring each job over the given time span. The expiration happens asymptotically,
  /// allowing the count to be always equal to value specified. This class is very fast but it has less degree of control compared to <see cref="k_DiscreteIntLoadLimiter"/>
  /// </summary>
  public class k_LinearIntLoadLimiter : IWorkLoadLimiter<int>
  {
    private readonly int mi_MaxLoad;
    private readonly TimeSpan mr_Span;    
    private DateTime mr_LastLoadTime;
    private readonly Single mf_SlopePerInterval;
    /// <summary>
    /// The field is volatile, but this alone does not make the subtract-then-add sequence in
    /// TryLoad atomic.
    /// </summary>
    private volatile Single mf_LastLoadBalance;
    /// <summary>
    /// Equals 10,000 ticks, which is one millisecond, so the slope is the drain per millisecond.
    /// </summary>
    private const Int64 ml_TimeAccuracy = 10L*1000L;
    
    /// <summary>
    /// Constructor to set up work load meter
    /// </summary>
    /// <param name="ai_MaxLoad">Maximum work load allowed</param>
    /// <param name="ar_Span">Time span for all the work</param>
    public k_LinearIntLoadLimiter(int ai_MaxLoad, TimeSpan ar_Span)
    {
      if (ai_MaxLoad <= 0)
      {
        throw new ArgumentException("Max load must be greater than 0.", nameof(ai_MaxLoad));
      }
      if (ar_Span.Ticks == 0L)
      {
        throw new ArgumentException("Span cannot be 0", nameof(ar_Span));
      }
      if (ar_Span.Ticks < ml_TimeAccuracy)
      {
        throw new ArgumentException("Span is to small", nameof(ar_Span));
      }
      mi_MaxLoad = ai_MaxLoad;    
      mr_Span = ar_Span;
      // The multiplication is done in long before the division. For example, MaxLoad 100 with Span
      // 10 s (100,000,000 ticks) gives 0.01 per ms, so 1 s drains 10.
      mf_SlopePerInterval = ai_MaxLoad*ml_TimeAccuracy/(Single)ar_Span.Ticks;
      Reset();
    }

    #region overloads

    /// <summary>
    /// Gets the load balance 
    /// </summary>
    /// <returns>Load balance, 0 if no load has been performed</returns>
    public int GetLoadBalance(DateTime ar_Time)
    {
      var lf_Expired = GetExpiredBalance(ar_Time);
      // The current balance is the stored value minus the drain so far, truncated and never below
      // 0. For example, a stored 3.0 with 1.5 drained gives 1.5, which truncates to 1 and
      // returns 1.
      return (Int32)Math.Max(mf_LastLoadBalance-lf_Expired, 0f);
    }

    /// <summary>
    /// Gets the relative load ratio, where value of less than 1.0 is under load
    /// </summary>
    public Single GetLoadRatio(DateTime ar_Time)
    {
      var lf_Expired = GetExpiredBalance(ar_Time);
      // Shifts the balance by MaxLoad, so a balance of 0 reads as 1.0 and −MaxLoad reads as 0. For
      // example, with MaxLoad 100 a balance of −50 gives 0.5.
      return (mf_LastLoadBalance-lf_Expired+mi_MaxLoad)/mi_MaxLoad;
    }

    /// <summary>
    /// Returns true if this work load is higher than maximum allowed work load
    /// </summary>
    public bool GetOverloaded(DateTime ar_Time)
    {
      var lf_Expired = GetExpiredBalance(ar_Time);
      // Equivalent to the current balance being above zero, computed without storing it.
      return mf_LastLoadBalance > lf_Expired;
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
        // The stored balance after the failed load, plus MaxLoad, matches the numerator used by
        // GetLoadRatio.
        throw new k_WorkLoadException<int>(this, (int)mf_LastLoadBalance + mi_MaxLoad, mi_MaxLoad);
      }
    }

    /// <summary>
    /// Tries to load a number of jobs
    /// </summary>
    /// <param name="ai_Count">Number of jobs</param>
    /// <returns>True if not overloaded, false if overloaded</returns>
    public bool TryLoad(int ai_Count, DateTime ar_Time)
    {
      TimeSpan lr_Diff;
      var lf_Expired = GetExpiredBalance(ar_Time, out lr_Diff);
      // Brings the balance up to ar_Time before the new count is applied.
      mf_LastLoadBalance -= lf_Expired;      
      // Shifting left by one doubles the span, so this branch runs after more than 20 s idle when
      // Span is 10 s. Only balances below −2×MaxLoad are cleared.
      if (lr_Diff.Ticks > mr_Span.Ticks << 1) 
      { //- it has been very long time, to avoid overflows
        if (mf_LastLoadBalance < -(mi_MaxLoad << 1))
        { //- balance will never be obtained (plus twice is for safe margin), reset
          mf_LastLoadBalance = 0;
        }
      }
      // The count is added even when it leads to overload, so rejected work keeps counting until
      // it drains.
      mf_LastLoadBalance += ai_Count;
      // Only loads move this time, which is why queries measure the drain from the last load and
      // not from the last query.
      mr_LastLoadTime = ar_Time;
      if (mf_LastLoadBalance > 0)
      {
        return false;
      }
      return true;
    }

    #endregion


    #region properties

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
        return mi_MaxLoad;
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
      mf_LastLoadBalance = 0;
      mr_LastLoadTime = DateTime.MinValue;
    }

    #endregion
    
    
    #region implementation
    
    private Single GetExpiredBalance(DateTime timeUtc)
    {
      TimeSpan lr_Diff;
      return GetExpiredBalance(timeUtc, out lr_Diff);
    }
    
    /// <summary>
    /// The drain is slope × elapsed ticks / accuracy. A timeUtc earlier than the last load gives a
    /// negative drain, which raises the balance.
    /// </summary>
    private Single GetExpiredBalance(DateTime timeUtc, out TimeSpan timeDiff)
    {
      timeDiff = timeUtc - mr_LastLoadTime;
      return mf_SlopePerInterval*timeDiff.Ticks/ml_TimeAccuracy;
    }

    #endregion
  }
}
