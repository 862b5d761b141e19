using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Message content.
    /// </summary>
    public class MessageContent
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _body;


        /// <summary>
        /// Initializes a new instance of the <see cref="MessageContent"/> class.
        /// </summary>
        public MessageContent()
        { }

        /// <summary>
        /// Gets or sets the name of the content.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Gets or sets the content.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        public string Body
        {
            get => _body;
            set => _body = value;
        }
    }
}
