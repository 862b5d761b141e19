using Microsoft;
using Dralevio.Framework.Net.Security;
using System.Diagnostics;

namespace Dralevio.Framework.Net.Messaging
{
    /// <summary>
    /// Represents the context for the given message.
    /// </summary>
    public struct MessageContext
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ISecurityContext _context;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string _address;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private object _customObject;


        /// <summary>
        /// Gets or sets the context for this message.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        public ISecurityContext Context
        {
            get => _context;
            set => _context = value;
        }


        /// <summary>
        /// Gets or sets the message address.
        /// </summary>
        /// <value>
        /// The message address.
        /// </value>
        public string MessageAddress
        {
            get => _address;
            set => _address = value;
        }


        /// <summary>
        /// Gets or sets a custom object associated with this context.
        /// </summary>
        public object CustomObject
        {
            get => _customObject;
            set => _customObject = value;
        }
    }
}
