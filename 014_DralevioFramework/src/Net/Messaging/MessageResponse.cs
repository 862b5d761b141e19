using Microsoft;
using Newtonsoft.Json;
using System;
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// A message response.
    /// </summary>
    public class MessageResponse : Message
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private MessageResponseStatus _status;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _exceptionMessage;

        /// <summary>
        /// Initializes a new instance of the <see cref="MessageResponse"/> class.
        /// </summary>
        public MessageResponse()
        { }


        /// <summary>
        /// Initializes a new instance of the <see cref="MessageResponse"/> class.
        /// </summary>
        /// <param name="messageId">The message correlation identifier.</param>
        /// <param name="hintText">A readable information for this message.</param>
        /// <param name="address">The queue address for this message response.</param>
        /// <param name="target">The target address for this message.</param>
        /// <param name="status">The status.</param>
        /// <param name="content">The message content.</param>
        /// <param name="ex">The exception that caused the error status.</param>
        public MessageResponse(int messageId, string hintText, string address, string target, MessageResponseStatus status, string content = null, Exception ex = null)
            : base(messageId, hintText, address, target, content == null ? new MessageContent[0] : new MessageContent[] { new MessageContent() { Name = string.Empty, Body = content } })
        {
            Status = status;
            Exception = ex;
        }


        /// <summary>
        /// Creates a response for the specified request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <param name="status">The status.</param>
        /// <param name="content">The content.</param>
        /// <param name="ex">The exception.</param>
        /// <returns>A new message response.</returns>
        /// <exception cref="ArgumentNullException">request</exception>
        public static MessageResponse Create(MessageRequest request, MessageResponseStatus status, string content = null, Exception ex = null)
        {
            Requires.NotNull(request, nameof(request));

            return new MessageResponse(request.Id, request.Hint, request.Address, request.Target, status, content, ex);
        }


        /// <summary>
        /// Gets or sets the message response status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public MessageResponseStatus Status
        {
            get => _status;
            set => _status = value;
        }


        /// <summary>
        /// Gets or sets the caused exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        [JsonIgnore]
        public Exception Exception
        {
            get
            {
                if (ExceptionMessage != null)
                    return new Exception(ExceptionMessage);

                return null;
            }
            set
            {
                if (value == null)
                {
                    ExceptionMessage = null;
                    return;
                }

                ExceptionMessage = value.Message;
            }
        }


        /// <summary>
        /// Gets or sets the exception message.
        /// </summary>
        /// <value>
        /// The exception message.
        /// </value>
        public string ExceptionMessage
        {
            get => _exceptionMessage;
            set => _exceptionMessage = value;
        }


        public override string ToString()
        {
            return $"Id : {Id}, target : {Target}, sent at : {CreationDate.UtcDateTime}, Status : {Status}, {Hint}, address : '{Address}'";
        }
    }
}
