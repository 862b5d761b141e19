/*
 * A scheduled event with an interval, a settable next run time, an execution method and a running
 * state, plus a callback variant that carries state.
 */
using System;

namespace Dralevio.Common
{
  public interface ISchedulerEvent
  {
    TimeSpan Interval { get; }
    DateTime NextRun { get; set; }
    void Execute();
    bool IsRunning { get; }
    void PrepareToExecution();
  }

  public interface ICallbackSchedulerEvent : ISchedulerEvent
  {
    object State { get; set; }
  }
}
