/*
 * Remote-control contract exposed over RPC as garmeVan.remoteControl. Enabled can be switched on
 * and off. Callers can read the session state, the current code and its image URI, and close the
 * session or request a new code. Events report newly received codes and changes to the Errors
 * flags.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.RemoteControl
{
    [RPC("garmeVan.remoteControl")]
    public interface IRemoteControl
    {
        [RPC(null, default(CacheType), true, false)]
        bool Enabled { get; set; }

        [RPCMethod]
        void
        CloseActiveSession();

        [RPCProperty]
        bool
        IsSessionActive { get; }

        [RPCMethod]
        void RequestNewCode();

        [RPCEvent]
        event SessionCodeReceivedEventHandler SessionCodeReceived;

        [RPCEvent]
        event ErrorStatusChangedEventHandler ErrorStatusChanged;

        [RPCProperty]
        Errors
        CurrentErrorState { get; }

        [RPCProperty]
        string
        CurrentSessionCode { get; }

        [RPCProperty]
        string
        CurrentSessionCodeImageUri { get; }
    }
}
