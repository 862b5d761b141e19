/*
 * Declares a named timer over JSON-RPC whose state, remaining seconds, duration and auto-restart
 * flag are all settable. It also offers start, stop, pause, resume and remove calls.
 */
using JsonRPC;
using System;

namespace GarmeVan.Modules.Contracts.Timers
{
    [RPC("garmeVan.timer")]
    public interface ITimer : IRPCLifeTimeAwareInstance, IDisposable
    {
        [RPC(CacheType = CacheType.Constant)]
        string Name { get; }

        /// <summary>
        /// State has a setter as well as the Start, Stop, Pause and Resume calls, so it can change
        /// either way.
        /// </summary>
        [RPC]
        TimerState State { get; set; }

        [RPC]
        float RemainingSeconds { get; set; }

        [RPC]
        float DurationInSeconds { get; set; }

        [RPC]
        bool AutoRestart { get; set; }

        [RPC]
        event TimerTriggeredEventHandler Triggered;

        [RPC]
        event TimerStateChangedEventHandler StateChanged;

        [RPC]
        void Start();

        [RPC]
        void Stop();

        [RPC]
        void Pause();

        [RPC]
        void Resume();

        [RPC]
        void Remove();
    }
}
