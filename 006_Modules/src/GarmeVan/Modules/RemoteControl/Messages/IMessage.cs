/*
 * Contract for a message that can be handled and that receives a DryIoc container when created.
 */
using DryIoc;

namespace GarmeVan.Modules.RemoteControl.Messages
{
    public interface IMessage
    {
        void Handle();

        void OnCreated(IContainer container);
    }
}
