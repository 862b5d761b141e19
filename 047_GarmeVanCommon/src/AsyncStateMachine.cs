/*
 * Base for state machines over an enum whose transitions run asynchronously. SwitchState hands
 * each request to a SingleTaskProcessor owned by the instance. Subclasses carry out the transition
 * in OnSwitchState and publish progress through the protected State setter, which raises
 * StateChanged only when the value really changes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GarmeVan.Common
{
  public abstract class AsyncStateMachine<TStateEnum>
    where TStateEnum: Enum
  {
    public delegate void StateChangedEventHandler(TStateEnum newState);

    private readonly SingleTaskProcessor taskProcessor;
    private TStateEnum state;
    private StateChangedEventHandler stateChanged;

    protected abstract Task OnSwitchState(TStateEnum to, object data);

    protected AsyncStateMachine(string name)
    {
      // A null name falls back to the runtime type's name, so a subclass Foo gets a processor
      // named "Foo".
      this.taskProcessor = new SingleTaskProcessor(name ?? this.GetType().Name);
    }

    protected AsyncStateMachine(TStateEnum startState = default(TStateEnum), string name = null) : this(name)
    {
      this.state = startState;
    }

    public TStateEnum State
    {
      get => this.state;
      protected set
      {
        if(this.state.Equals(value)) // Nur setzen, wenn änderung
          return;

        this.state = value;
        // Handlers run synchronously on the thread that sets the state, in the middle of the
        // transition.
        this.stateChanged?.Invoke(value);
      }
    }

    public event StateChangedEventHandler StateChanged
    {
      add
      {
        StateChangedEventHandler comparand, previousHandler;
        previousHandler = this.stateChanged;
        // Lock-free add: the combined delegate is stored only if the field still holds the one it
        // was built from; otherwise the loop retries with the newer value, so concurrent
        // subscriptions are not lost.
        do
        {
          comparand = previousHandler;
          var newHandler = (StateChangedEventHandler)Delegate.Combine(comparand, value);
          previousHandler = Interlocked.CompareExchange(ref this.stateChanged, newHandler, comparand);
        } while(previousHandler != comparand);
      }
      remove
      {
        StateChangedEventHandler comparand, previousHandler;
        previousHandler = this.stateChanged;
        do
        {
          comparand = previousHandler;
          var newHandler = (StateChangedEventHandler)Delegate.Remove(comparand, value);
          previousHandler = Interlocked.CompareExchange(ref this.stateChanged, newHandler, comparand);
        } while(previousHandler != comparand);
      }
    }

    protected Task SwitchState(TStateEnum targetState, object data = null)
    {
      // OnSwitchState is not called here; it is passed to the processor together with the captured
      // target state and data.
      return this.taskProcessor.Enqueue(() => this.OnSwitchState(targetState, data));
    }
  }
}
