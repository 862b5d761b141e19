/*
 * Callback type for IRemoteControl.ErrorStatusChanged, which receives the Errors flag set.
 */
namespace GarmeVan.Modules.Contracts.RemoteControl
{
    public delegate void ErrorStatusChangedEventHandler(Errors error);
}
