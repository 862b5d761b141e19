/*
 * Adds a start/stop lifecycle to AsyncStateMachine; subclasses supply OnStart, OnStop and OnError,
 * and request transitions through the protected Switch methods. Starting is only attempted from
 * Stopped or Error, and stopping only from Started or Error. While the hook runs, the state shows
 * Starting or Stopping.
 */
using System;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
  /// <summary>
  /// Base class for async state machines to start and stop an application extension.
  /// </summary>
  public abstract class AsyncStartAndStopStateMachine : AsyncStateMachine<StartStopStates>
  {
    protected abstract Task OnStart();
    protected abstract Task OnStop();
    protected abstract void OnError(Exception exception);

    protected override async Task OnSwitchState(StartStopStates to, object data)
    {
      switch (to)
      {
        case StartStopStates.Started:
        {
          if (State == StartStopStates.Error || State == StartStopStates.Stopped)
          {
            try
            {
              State = StartStopStates.Starting;
              await OnStart().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
              State = StartStopStates.Error;
              OnError(exception);
              // The state is left at Error and the exception goes to whoever awaits the switch
              // task, so the final assignment to the target state is not reached.
              throw;
            }
          }
          break;
        }
        case StartStopStates.Stopped:
        {
          if (State == StartStopStates.Error || State == StartStopStates.Started)
          {
            try
            {
              State = StartStopStates.Stopping;
              await OnStop().ConfigureAwait(false);
            }
            catch (Exception exception)
            {
              State = StartStopStates.Error;
              OnError(exception);
              throw;
            }
          }
          break;
        }
        case StartStopStates.Error:
        {
          // The closing assignment writes Error again, but the setter ignores an unchanged value,
          // so StateChanged fires once.
          State = StartStopStates.Error;

          if(data is Exception exception)
            OnError(exception);

          break;
        }
      }

      // Also reached when a guard skipped the hook, e.g. asking for Started while already Started
      // calls no OnStart and reassigns the same value, which raises no event.
      State = to;
    }

    protected Task SwitchToStartedState()
    {
      return SwitchState(StartStopStates.Started);
    }

    protected Task SwitchToStoppedState()
    {
      return SwitchState(StartStopStates.Stopped);
    }

    protected Task SwitchToErrorState(Exception exception)
    {
      return SwitchState(StartStopStates.Error, exception);
    }
  }
}
