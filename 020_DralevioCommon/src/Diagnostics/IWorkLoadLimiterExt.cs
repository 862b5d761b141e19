/*
 * Convenience overloads that stamp each call with DateTime.UtcNow. Through them, the window
 * arithmetic and LastLoadTime of any limiter run in UTC. DateTime subtraction ignores Kind, so
 * mixing these with calls that pass local times skews the elapsed spans.
 */
using System;

namespace Dralevio.Common.Diagnostics
{
  /// <summary>
  /// Extensions for measurement of performance work loads
  /// </summary>
  public static class IWorkLoadLimiterExt
  {
    /// <summary>
    /// Gets the load balance at the current time
    /// </summary>
    /// <typeparam name="T">Datatype for accounting for load level and bandwidth max load</typeparam>
    /// <param name="meter">IWorkLimiter instance</param>
    /// <returns>Load (0%,...100%,...) &lt; 0 is not overloaded, &gt; 0 is overloaded</returns>
    public static T GetLoadBalance<T>(this IWorkLoadLimiter<T> meter)
    {
      // The limiter's own balance rules apply, so the value depends on which limiter is used.
      return meter.GetLoadBalance(DateTime.UtcNow);
    }

    /// <summary>
    /// Gets the load ratio at the current time, &lt; 1 is not overloaded, &gt; 1 is overloaded
    /// </summary>
    /// <param name="meter">IWorkLimiter instance</param>
    /// <returns>Load (0%,...100%,...) &lt; 1.0 is not overloaded, &gt; 1.0 is overloaded</returns>
    public static float GetLoadRatio<T>(this IWorkLoadLimiter<T> meter)
    {
      return meter.GetLoadRatio(DateTime.UtcNow);
    }

    /// <summary>
    /// Returns true if this work load is higher than maximum allowed work load at the current time
    /// </summary>
    public static bool GetOverloaded<T>(this IWorkLoadLimiter<T> meter)
    {
      // The same time source applies to the check as to Load and TryLoad, so their results stay
      // comparable.
      return meter.GetOverloaded(DateTime.UtcNow);
    }

    /// <summary>
    /// Adds specified work energy level
    /// </summary>
    /// <param name="loadEvent">Number of jobs</param>
    /// <exception cref="k_WorkLoadException">Thrown if work load has been exceeded</exception>
    public static void Load<T>(this IWorkLoadLimiter<T> meter, T loadEvent)
    {
      meter.Load(loadEvent, DateTime.UtcNow);
    }

    /// <summary>
    /// Tries to load a number of jobs
    /// </summary>
    /// <param name="loadEvent">Number of jobs</param>
    /// <returns>True if not overloaded, false if overloaded</returns>
    public static bool TryLoad<T>(this IWorkLoadLimiter<T> meter, T loadEvent)
    {
      // The implementation decides whether a rejected load still counts toward the balance.
      return meter.TryLoad(loadEvent, DateTime.UtcNow);
    }
  }
}
