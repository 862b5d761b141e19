/*
 * Callback type for IRemoteControl.SessionCodeReceived, which receives the session code as a
 * string.
 */
namespace GarmeVan.Modules.Contracts.RemoteControl
{
    public delegate void SessionCodeReceivedEventHandler(string sessionCode);
}
