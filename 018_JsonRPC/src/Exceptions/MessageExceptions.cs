using System;

namespace JsonRPC.Exceptions
{
    /// <summary>
    /// Thrown when a connection to the server is not available.
    /// </summary>
    public class NotConnectedException : Exception
    {
        public NotConnectedException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when something is started twice.
    /// </summary>
    public class AlreadyStartedException : Exception
    {
        public AlreadyStartedException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when a type carries no RPC data.
    /// </summary>
    public class NoRPCDataFoundException : Exception
    {
        public NoRPCDataFoundException(Type type)
            : base($"No RPC data found for type '{type?.FullName}'.")
        {
            Type = type;
        }

        public Type Type { get; }
    }

    /// <summary>
    /// Thrown when a request names an instance that is not registered.
    /// </summary>
    public class MessageHandlerInstanceNotFoundException : Exception
    {
        public MessageHandlerInstanceNotFoundException(string message) : base(message) { }
    }

    /// <summary>
    /// Thrown when a request names a method that is not registered.
    /// </summary>
    public class MessageHandlerMethodNotFoundException : Exception
    {
        public MessageHandlerMethodNotFoundException(string message) : base(message) { }
    }
}
