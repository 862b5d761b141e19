/*
 * Defines a serializable message bus exception whose three constructors pass their arguments
 * straight to MessageBusException.
 */
using System;

namespace Dralevio.Framework.Net.Messaging
{
    [Serializable]
    public class DisconnectRequiredException : MessageBusException
    {
        public DisconnectRequiredException()
        { }

        public DisconnectRequiredException(string message) : base(message)
        { }

        public DisconnectRequiredException(string message, Exception inner) : base(message, inner)
        { }
    }
}
