using Microsoft;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Represents a base message request.
    /// </summary>
    public abstract class Message
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private IEnumerable<MessageContent> _contents;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DateTimeOffset _creationDate;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _hint;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private int _id;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _target;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _address;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private DateTimeOffset _receivedDate;

        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        protected Message()
        {
            CreationDate = DateTime.UtcNow;
            Contents = new List<MessageContent>(1);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="Message"/> class.
        /// </summary>
        /// <param name="messageId">
        /// The message correlation identifier.
        /// </param>
        /// <param name="target">The target address for this message.</param>
        /// <param name="address">The queue address for this message.</param>
        /// <param name="hintText">A readable information for this message.</param>
        /// <param name="contents">Setup the message contents.</param>
        /// <exception cref="ArgumentException">target</exception>
        protected Message(int messageId, string hintText, string address, string target, params MessageContent[] contents) : this()
        {
            Requires.NotNullOrEmpty(target, nameof(target));

            Contents = contents;
            Id = messageId;
            Target = target;
            Hint = hintText;
            Address = address;
        }


        /// <summary>
        /// Gets the message payload.
        /// </summary>
        /// <value>
        /// The message payload.
        /// </value>
        [JsonIgnoreAttribute]
        public IEnumerable<MessageContent> Contents
        {
            get => _contents;
            set => _contents = value;
        }


        /// <summary>
        /// Gets the first content as string.
        /// </summary>
        /// <value>
        /// The content.
        /// </value>
        [JsonIgnoreAttribute]
        public string Content
        {
            get
            {
                if (!Contents.Any())
                    return null;

                return Contents.First().Body;
            }
        }

        /// <summary>
        /// Gets the creation date in UTC.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        public DateTimeOffset CreationDate
        {
            get => _creationDate;
            set => _creationDate = value;
        }


        /// <summary>
        /// Gets a hint for this message.
        /// </summary>
        /// <value>
        /// The hint.
        /// </value>
        public string Hint
        {
            get => _hint;
            set => _hint = value;
        }


        /// <summary>
        /// Gets the unique id for this message. It is used to correlate responses with requests.
        /// </summary>
        public int Id
        {
            get => _id;
            set => _id = value;
        }


        /// <summary>
        /// Gets the target address for this message.
        /// </summary>
        /// <value>
        /// The target.
        /// </value>
        [JsonIgnoreAttribute]
        public string Target
        {
            get => _target;
            set => _target = value;
        }


        /// <summary>
        /// Gets the queue address for this message.
        /// </summary>
        /// <value>
        /// The address.
        /// </value>
        [JsonIgnoreAttribute]
        public string Address
        {
            get => _address;
            set => _address = value;
        }


        /// <summary>
        /// Gets the received date.
        /// </summary>
        /// <value>
        /// The received date.
        /// </value>
        public DateTimeOffset ReceivedDate
        {
            get => _receivedDate;
            set => _receivedDate = value;
        }


        /// <summary>
        /// Adds a new content for target.
        /// </summary>
        /// <param name="name">The part name, cannot be <c>null</c>.</param>
        /// <param name="content">The content.</param>
        public void AddContent(string name, string content)
        {
            List<MessageContent> list;

            if (Contents is List<MessageContent>)
            {
                list = (List<MessageContent>)Contents;
            }
            else
            {
                list = new List<MessageContent>(Contents.Count() + 1);
                list.AddRange(Contents);
            }

            list.Add(new MessageContent { Name = name, Body = content });
            Contents = list;
        }
    }
}
