/*
 * Exception that carries a JsonRpcError, so a failing RPC method can hand a structured code,
 * message and data back to JsonRpcTarget, which places it in the response's error. Each
 * constructor builds the error from its own arguments, and the base message embeds the code and,
 * when given, the message.
 */
using System;

namespace Dralevio.Framework.JsonRpc
{
    public class JsonRpcException : Exception
    {
        protected JsonRpcError error;

        public JsonRpcException(ErrorType code) : base($"JSON RPC Exception code={code}")
        {
            this.error = new JsonRpcError(code);
        }

        public JsonRpcException(ErrorType code, string message) : base($"JSON RPC Exception code={code} message={message}")
        {
            this.error = new JsonRpcError(code, message);
        }

        public JsonRpcException(ErrorType code, object data) : base($"JSON RPC Exception code={code}")
        {
            this.error = new JsonRpcError(code, data);
        }

        public JsonRpcException(ErrorType code, string message, object data) : base($"JSON RPC Exception code={code} message={message}")
        {
            this.error = new JsonRpcError(code, message, data);
        }

        /// <summary>
        /// error must not be null, because its Code is read while the base message is built.
        /// </summary>
        public JsonRpcException(JsonRpcError error) : base($"JSON RPC Exception code={error.Code}")
        {
            this.error = error;
        }

        public JsonRpcError Error
        {
            get => this.error;
            set => this.error = value;
        }
    }
}
