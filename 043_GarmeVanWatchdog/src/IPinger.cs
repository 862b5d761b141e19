/*
 * Declares the delegate shapes for ping traffic and an RPC contract named "pinger": the remote
 * side raises PingReceived with a timeout in seconds, answers through Pong, and ForcePingTimeout
 * triggers the timeout on demand.
 */
using JsonRPC;

namespace GarmeVan.Watchdog
{
    public delegate void PongDelegate();

    public delegate void PingReceivedEventHandler(PongDelegate pong);

    public delegate void PingTimeoutImminentEventHandler(PingableComponent[] pendingComponents);

    public delegate void PingerNotReachableEventHandler(bool connectionAttemptAborted);

    public delegate void PingerPingReceivedEventHandler(int timeoutInSeconds);

    [RPC("pinger")]
    public interface IPinger
    {
        [RPC(CacheType.NotCacheable)]
        event PingerPingReceivedEventHandler PingReceived;
        [RPC(CacheType.NotCacheable)]
        void ForcePingTimeout();
        [RPC(CacheType.NotCacheable, true)]
        void Pong();
    }
}
