namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Represents a message request.
    /// </summary>
    public class MessageRequest : Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MessageRequest" /> class.
        /// </summary>
        public MessageRequest()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageRequest" /> class.
        /// </summary>
        /// <param name="messageId">The message correlation identifier.</param>
        /// <param name="hintText">A readable information for this message.</param>
        /// <param name="address">The queue address for this message response.</param>
        /// <param name="target">The target address for this message.</param>
        /// <param name="content">The message content.</param>
        public MessageRequest(int messageId, string hintText, string address, string target, string content = null)
            : base(messageId, hintText, address, target, content == null ? new MessageContent[0] : new MessageContent[] { new MessageContent() { Name = string.Empty, Body = content } })
        { }

        public override string ToString()
        {
            return $"Id : {Id}, target : {Target}, sent at : {CreationDate.UtcDateTime}, {Hint}, address : '{Address}'";
        }
    }
}
