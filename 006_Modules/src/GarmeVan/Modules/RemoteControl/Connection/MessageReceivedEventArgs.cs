/*
 * Defines the callback that hands a received message to subscribers as an IMessage.
 */
using GarmeVan.Modules.RemoteControl.Messages;

namespace GarmeVan.Modules.RemoteControl.Connection
{
    public delegate void MessageReceivedEventHandler(IMessage message);
}
