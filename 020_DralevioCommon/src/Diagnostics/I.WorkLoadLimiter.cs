/*
 * Limits a load of type T to MaxLoad within a time Span; every query takes the time explicitly,
 * and TryLoad returns a bool.
 */
using System;

namespace Dralevio.Common.Diagnostics
{
  public interface IWorkLoadLimiter<T>
  {
    TimeSpan Span { get; }
    T MaxLoad { get; }
    DateTime LastLoadTime { get; }

    void Reset();

    T GetLoadBalance(DateTime time);

    float GetLoadRatio(DateTime time);

    bool GetOverloaded(DateTime time);

    void Load(T loadEvent, DateTime time);

    bool TryLoad(T loadEvent, DateTime time);
  }
}
