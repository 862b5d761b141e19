/*
 * Remote procedure call contract for the document scanner: scan results and errors arrive through
 * events, while methods returning Boolean values enable or disable the feeder, reconnect and eject
 * documents.
 */
using JsonRPC;
using GarmeVan.Modules.Devices;
using GarmeVan.Modules.Devices.Native;

namespace GarmeVan.Modules.Devices
{
    public delegate void BarCodeScannedEventHandler(IScanResultEventArgs result);    
    public delegate void ErrorEventHandler(string error, string caller);
    [RPC("pdiScanner")]
    public interface IPdiScanner
    {
        [RPC] event BarCodeScannedEventHandler BarcodeScanned;
        /// <summary>
        /// Unlike ScanError, this event carries no RPC attribute, so it is left out of the remote
        /// contract marked here.
        /// </summary>
        event ErrorEventHandler Error;
        [RPC] event ErrorEventHandler ScanError;
        [RPC] event ScanCompletedEventHandler ScanCompleted;        
        [RPC] bool HadScanningError { get; }
        [RPC] string ImprintImageFilePath { get; set; }
        [RPC] int ResponseTimeoutInMilliseconds { get; set; }
        [RPC] bool EnableFeederAsync();
        [RPC] bool DisableFeederAsync();
        [RPC] bool ReconnectAsync(bool fast = false);
        [RPC] bool EjectFrontAsync(bool force = false);
        [RPC] bool EjectBackAsync(bool force = false);
        [RPC] bool EjectAsync(pd_eject_directions direction);
    }
}
