/*
 * Defines execution states and a scheduler contract that keeps ISchedulerEvent objects. It creates
 * callback events that run daily at a UTC time of day, once at a UTC time, or periodically from a
 * UTC start time. Each creator has an overload that adds an asynchronous flag and a limit on
 * parallel calls.
 */
using System;
using System.Threading;

namespace Dralevio.Common
{
  /// <summary>
  /// The values are explicit, so stored or serialized numbers keep their meaning only while these
  /// values stay unchanged.
  /// </summary>
  [Serializable]
  public enum e_ExecutionState
  {
    NotRunning    = 0,
    Running       = 1,
    Paused        = 2,
    Aborted       = 3,
    Completed     = 4,
    Failed        = 5,
  };

  public interface IScheduler
  {
    bool IsRunning { get; }

    void AddEvent(ISchedulerEvent ak_Event);

    ICallbackSchedulerEvent CreateDailyEvent(
      TimerCallback ak_Handler,
      object ak_State,
      TimeSpan ar_TimeOfDayUtc);

    ICallbackSchedulerEvent CreateDailyEvent(
      TimerCallback ak_Handler,
      object ak_State,
      TimeSpan ar_TimeOfDayUtc,
      bool ab_Asynchronous,
      int ai_MaxParallelCalls);

    ICallbackSchedulerEvent CreateOneTimeEvent(
      TimerCallback ak_Handler,
      object ak_State,
      DateTime ar_TimeUtc);

    ICallbackSchedulerEvent CreateOneTimeEvent(
      TimerCallback ak_Handler,
      object ak_State,
      DateTime ar_TimeUtc,
      bool ab_Asynchronous,
      int ai_MaxParallelCalls);

    ICallbackSchedulerEvent CreatePeriodicEvent(
      TimerCallback ak_Handler,
      object ak_State,
      DateTime ar_StartTimeUtc,
      TimeSpan ar_Period);

    ICallbackSchedulerEvent CreatePeriodicEvent(
      TimerCallback ak_Handler,
      object ak_State,
      DateTime ar_StartTimeUtc,
      TimeSpan ar_Period,
      bool ab_Asynchronous,
      int ai_MaxParallelCalls);

    bool ContainsEvent(ISchedulerEvent ak_Event);

    bool RemoveEvent(ISchedulerEvent ak_Event);

    void Start();

    void Stop();
  }
}
