/*
 * Carries an error sent back in a response and maps it to a local exception. The code is stored as
 * a plain int, so any number read from JSON fits. When ToException builds the exception to raise,
 * a serialized exception in Data takes priority over the code.
 */
using JsonRPC.ExceptionSerializers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonRPC.Messages.Client {
    public class Error {
        /// <summary>
        /// The -327xx values are the reserved JSON-RPC 2.0 codes; the small negative ones are this
        /// library's own.
        /// </summary>
        public enum ErrorCode {
            ParseError = -32700,
            InvalidRequest = -32600,
            MethodNotFound = -32601,
            InvalidParams = -32602,
            InternalError = -32603,
            ClientIsShuttingDown = -1,
            Disconnected = -2,
            InstanceDoesNotExist = -3
        }

        public int Code;
        public SerializedRPCException Data;

        public string Message;

        public Error() { }

        public Error(ErrorCode errorCode, string message)
            : this(errorCode) {
            this.Message = message;
        }

        public Error(ErrorCode errorCode, System.Exception exception)
            : this(errorCode) {
            // The chained constructor sets only the code; this instance and the exception are then
            // handed to the default serializer manager.
            RPCExceptionSerializerManager.Default.Serialize(this, exception);
        }

        private Error(ErrorCode errorCode) {
            this.Code = (int)errorCode;
        }

        public System.Exception ToException() {
            if (this.Data != null) {
                return this.Data.ToException();
            }

            // Codes outside the enum, such as 42, still cast and fall to the default branch, which
            // gives an InternalErrorRPCException.
            switch ((ErrorCode)this.Code) {
                case ErrorCode.ParseError:
                    return new Exceptions.ParseErrorRPCException(this);
                case ErrorCode.InvalidRequest:
                    return new Exceptions.InvalidRequestRPCException(this);
                case ErrorCode.MethodNotFound:
                    return new Exceptions.MethodNotFoundRPCException(this);
                case ErrorCode.InvalidParams:
                    return new Exceptions.InvalidParamsRPCException(this);
                case ErrorCode.InternalError:
                    return new Exceptions.InternalErrorRPCException(this);
                case ErrorCode.ClientIsShuttingDown:
                    return new Exceptions.ClientIsShuttingDownRPCException(this);
                case ErrorCode.Disconnected:
                    return new Exceptions.NotConnectedRPCException(this);
                case ErrorCode.InstanceDoesNotExist:
                    return new Exceptions.InstanceDoesNotExistRPCException(this);
                default:
                    return new Exceptions.InternalErrorRPCException(this);
            }
        }
    }
}
