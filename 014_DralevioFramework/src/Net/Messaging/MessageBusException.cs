/*
 * Exception type from which DisconnectRequiredException derives; its three constructors only
 * forward to Exception.
 */
using System;

namespace Dralevio.Framework.Net.Messaging
{
    public class MessageBusException : Exception
    {
        public MessageBusException()
        { }

        public MessageBusException(string message) : base(message)
        { }

        public MessageBusException(string message, Exception inner) : base(message, inner)
        { }
    }
}
