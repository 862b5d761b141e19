using System;
using JsonRPC.Messages.Client;

namespace JsonRPC.Exceptions
{
    /// <summary>
    /// An error returned by the remote side of a JSON-RPC connection.
    /// </summary>
    public class RPCException : Exception
    {
        public RPCException(Error error)
            : base(error?.Message)
        {
            Error = error;
        }

        /// <summary>
        /// Gets the error as it came over the wire.
        /// </summary>
        public Error Error { get; }
    }

    public class ParseErrorRPCException : RPCException
    {
        public ParseErrorRPCException(Error error) : base(error) { }
    }

    public class InvalidRequestRPCException : RPCException
    {
        public InvalidRequestRPCException(Error error) : base(error) { }
    }

    public class MethodNotFoundRPCException : RPCException
    {
        public MethodNotFoundRPCException(Error error) : base(error) { }
    }

    public class InvalidParamsRPCException : RPCException
    {
        public InvalidParamsRPCException(Error error) : base(error) { }
    }

    public class InternalErrorRPCException : RPCException
    {
        public InternalErrorRPCException(Error error) : base(error) { }
    }

    public class ClientIsShuttingDownRPCException : RPCException
    {
        public ClientIsShuttingDownRPCException(Error error) : base(error) { }
    }

    public class NotConnectedRPCException : RPCException
    {
        public NotConnectedRPCException(Error error) : base(error) { }
    }

    public class InstanceDoesNotExistRPCException : RPCException
    {
        public InstanceDoesNotExistRPCException(Error error) : base(error) { }
    }

    public class RequestTimeoutRPCException : RPCException
    {
        public RequestTimeoutRPCException(Error error) : base(error) { }
    }
}
