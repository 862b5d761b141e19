/*
 * Binds the generic Bus to the MessageRequest and MessageResponse types and adds no behaviour of
 * its own. The first constructor gets a logger named "MessageBus" from the factory and forwards to
 * the second, which passes every dependency to the base.
 */
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Framework.Serialization;

namespace Dralevio.Framework.Net.Messaging
{
    public class MessageBus : Bus<MessageRequest, MessageResponse>, IMessageBus
    {
        public MessageBus(
            ILoggerFactory loggerFactory,
        ISender<System.ArraySegment<byte>> sender,
        IReceiver<System.ArraySegment<byte>> receiver,
        IBinarySerializer<Message> messageSerializer)
            : this(loggerFactory.Create("MessageBus"), sender, receiver, messageSerializer)
        {
        }

        public MessageBus(
            ILogger logger,
            ISender<System.ArraySegment<byte>> sender,
            IReceiver<System.ArraySegment<byte>> receiver,
            IBinarySerializer<Message> messageSerializer) : base(logger, sender, receiver, messageSerializer)
        { }
    }
}
