using Microsoft;
using Dralevio.Framework.Net.Security;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Default implementation creates context based on execution context.
    /// </summary>
    public class MessageContextCreator : IMessageContextCreator<MessageRequest, MessageResponse>
    {
        /// <summary>
        /// Creates a context for the specified message.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="message">The message.</param>
        /// <returns>
        /// A message context to be used in on the processing loop.
        /// </returns>
        public virtual MessageContext Create(ISecurityContext executionContext, MessageRequest message)
        {
            Requires.NotNull(executionContext, nameof(executionContext));
            Requires.NotNull(message, nameof(message));

            return new MessageContext { MessageAddress = message.Address, Context = executionContext };
        }


        /// <summary>
        /// Post processes the specified message.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="messageContext">The message context.</param>
        /// <param name="message">The message response.</param>
        public virtual void PostProcessResponse(ISecurityContext executionContext, MessageContext messageContext, MessageResponse message)
        {
        }
    }
}
