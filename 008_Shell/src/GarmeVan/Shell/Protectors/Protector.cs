/*
 * Exposes the async start/stop state machine as public StartAsync and StopAsync methods. Dispose
 * blocks the calling thread until the stop finishes. Any error the state machine reports is
 * rethrown to its caller.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using GarmeVan.Common;


namespace GarmeVan.Shell.Protectors
{
    public abstract class Protector : AsyncStartAndStopStateMachine, IDisposable
    {
        [NotNull]
        public Task StartAsync()
        {
            return SwitchToStartedState();
        }

        [NotNull]
        public Task StopAsync()
        {
            return SwitchToStoppedState();
        }

        public virtual void Dispose()
        {
            // This blocks synchronously on the stop task. Disposing from inside the state
            // machine's own awaited continuation could therefore wait on itself.
            StopAsync().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        protected override void OnError(Exception ex)
        {
            // Errors are not handled here; they propagate from wherever the base state machine
            // invokes OnError.
            throw ex;
        }
    }
}
