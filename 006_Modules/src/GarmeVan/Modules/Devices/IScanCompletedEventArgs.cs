/*
 * Handed to ScanCompleted subscribers: it reports whether every result was valid, and it imprints
 * an ImprintEntry or ejects the document front or back.
 */
using JsonRPC;
using GarmeVan.Modules.Devices.Native;
using System.Dynamic;

namespace GarmeVan.Modules.Devices
{
    public delegate void ScanCompletedEventHandler(IScanCompletedEventArgs args);

    [RPC("pdiScanner.scanCompleted")]
    [RPCElement]
    public interface IScanCompletedEventArgs
    {        
        [RPC] bool AllValid { get; }

        [RPC] void EjectFront();

        [RPC] void EjectBack();

        [RPC] void Imprint(ImprintEntry entry);
    }
}
