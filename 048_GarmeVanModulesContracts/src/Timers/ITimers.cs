/*
 * Declares the timer registry over JSON-RPC. Timers are created with a name and a duration in
 * seconds, found by name, listed and removed.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Timers
{
    [RPC("garmeVan.timers")]
    public interface ITimers
    {
        [RPC]
        ITimer Create(string name, float durationInSeconds);

        [RPC]
        void Remove(ITimer timer);

        [RPC]
        ITimer Find(string name);

        [RPC]
        ITimer[] All { get; }

        [RPC]
        event TimerTriggeredEventHandler Triggered;

        [RPC]
        event TimerStateChangedEventHandler StateChanged;
    }
}
