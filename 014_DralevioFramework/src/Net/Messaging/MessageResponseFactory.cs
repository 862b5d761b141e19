using System;
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Creates new message responses.
    /// </summary>
    public class MessageResponseFactory : IMessageResponseFactory<MessageRequest, MessageResponse>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Func<string> _getBusyContent;


        /// <summary>
        /// Initializes a new instance of the <see cref="MessageResponseFactory" /> class.
        /// </summary>
        public MessageResponseFactory()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="MessageResponseFactory" /> class.
        /// </summary>
        /// <param name="getBusyContent">A function that returns a default busy content response. This function will be called when the client explicitly replies with a null busy content.</param>
        public MessageResponseFactory(Func<string> getBusyContent)
        {
            _getBusyContent = getBusyContent;
        }


        /// <summary>
        /// Creates a <see cref="MessageResponse"/> for the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="status">The status of the response.</param>
        /// <param name="content">The first message content, optional.</param>
        /// <param name="ex">The exception that cause a error response, optional.</param>
        /// <returns>A new <see cref="MessageResponse"/>.</returns>
        public MessageResponse Create(MessageRequest request, MessageResponseStatus status, string content = null, Exception ex = null)
        {
            if (status == MessageResponseStatus.Busy)
            {
                if (content == null)
                {
                    content = _getBusyContent?.Invoke();
                }
            }

            return MessageResponse.Create(request, status, content, ex);
        }
    }
}
