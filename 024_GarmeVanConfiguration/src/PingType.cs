/*
 * Ping types are numbered by declaration order, not alphabetically: Auto is 0, None 2 and RPCProxy
 * 13, so inserting a member shifts later values.
 */
namespace GarmeVan.Configuration
{
    public enum PingType
    {
        Auto,
        MessageLoop,
        None,
        GarmeVan,
        AppActive,
        Process,
        ProcessRunning,
        Rpc,
        PingerBidirectional,
        Heartbeat,
        Message,
        ConnectLayerSignalRPriorToExponentialBackOffLoop,
        PipeNamedByIdAndKey,
        RPCProxy
    }
}
