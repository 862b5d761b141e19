/*
 * Target exception that keeps a JSON-RPC error code and data. The code is stored as the base
 * integer Code and cast back by JsonRpcErrorCode.
 */
using Dralevio.Framework.Net.DataSources;

namespace Dralevio.Framework.JsonRpc
{
    public class JsonRpcTargetException : TargetException
    {
        public JsonRpcTargetException(string targetName, string message, ErrorType code, object errorData) : base(targetName, message, (int)code)
        {
            this.JsonRpcErrorData = errorData;
        }

        public object JsonRpcErrorData { get; private set; }
        public ErrorType JsonRpcErrorCode => (ErrorType)this.Code;
    }
}
