/*
 * Callback shapes for Pinger results: pong, timeout and ponger disconnect.
 */
namespace GarmeVan.Watchdog
{
    public delegate void PongReceivedEventHandler(Pinger sender);

    public delegate void TimedOutEventHandler(Pinger sender);

    public delegate void PongerDisconnectedEventHandler();
}
