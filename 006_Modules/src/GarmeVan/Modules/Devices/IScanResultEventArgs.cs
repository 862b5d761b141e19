/*
 * Remote procedure call contract for one scan result: callers read the scanned data and mark it
 * valid or invalid.
 */
using JsonRPC;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace GarmeVan.Modules.Devices
{
    [RPCElement]
    [RPC("pdiScanner.scanResult")]
    public interface IScanResultEventArgs
    {
        [RPC] string Data { get; }

        [RPC] bool HasData { get; }

        [RPC] void MarkValid();

        [RPC] void MarkInvalid();
    }
}
