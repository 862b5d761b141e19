using DryIoc;
using Newtonsoft.Json;

namespace GarmeVan.Modules.RemoteControl.Messages
{
    /// <summary>
    /// Makes the message object for a JSON text received on the remote-control hub: its "Type" names the class in
    /// this namespace; unknown types give null.
    /// </summary>
    public class MessageFactory
    {
        private readonly IContainer container;

        public MessageFactory(IContainer container)
        {
            this.container = container;
        }

        public IMessage Create(string json)
        {
            var type = JsonConvert.DeserializeObject<UnknownMessage>(json)?.Type;
            IMessage message;
            switch (type)
            {
                case nameof(SessionCodeMessage):
                    message = JsonConvert.DeserializeObject<SessionCodeMessage>(json);
                    break;
                case nameof(WebsiteConnectedMessage):
                    message = new WebsiteConnectedMessage();
                    break;
                case nameof(ResetConnectionMessage):
                    message = new ResetConnectionMessage();
                    break;
                default:
                    return null;
            }

            message.OnCreated(container);
            return message;
        }
    }

    /// <summary>Base of the hub's messages: they act on the runtime's remote-control module.</summary>
    public abstract class RemoteControlMessage : IMessage
    {
        protected RemoteControl RemoteControl { get; private set; }

        public abstract void Handle();

        public void OnCreated(IContainer container)
        {
            RemoteControl = container.Resolve<GarmeVan.Modules.Contracts.RemoteControl.IRemoteControl>() as RemoteControl;
        }
    }

    /// <summary>The server assigned a session code.</summary>
    public class SessionCodeMessage : RemoteControlMessage
    {
        public string Code;

        public override void Handle() => RemoteControl.HandleSessionCodeReceived(Code);
    }

    /// <summary>The supporter's website joined the session.</summary>
    public class WebsiteConnectedMessage : RemoteControlMessage
    {
        public override void Handle() => RemoteControl.OnWebsiteConnected();
    }

    /// <summary>The server ended the session: start over with a new code.</summary>
    public class ResetConnectionMessage : RemoteControlMessage
    {
        public override void Handle() => RemoteControl.ResetConnection();
    }
}
