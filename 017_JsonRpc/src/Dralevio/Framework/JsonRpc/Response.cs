/*
 * Base JSON-RPC response holding version, id and error. Subclasses supply the result through
 * GetResult, so callers can read it without knowing its type.
 */
namespace Dralevio.Framework.JsonRpc
{
    public abstract class Response
    {
        protected Response() { }

        public abstract ResponseResult GetResult();

        #region Properties
        public string Jsonrpc => "2.0";
        public JsonRpcError Error { get; set; }
        public int Id { get; set; }
        #endregion

        #region ToString
        public override string ToString() => $"Response: id={Id} error={Error}";
        #endregion
    }
}
