/*
 * Base type for RPC results, plus the generic response that carries one. Void and TaskVoid are
 * shared empty results that a method with nothing to return can hand back.
 */
using System;
using System.Threading.Tasks;

namespace Dralevio.Framework.JsonRpc
{
    public class ResponseResult
    {
        public ResponseResult() { }

        public static readonly ResponseResult Void = new ResponseResult();
        public static readonly Task<ResponseResult> TaskVoid = Task.FromResult(Void);
    }

    public class Response<TResult> : Response where TResult : ResponseResult
    {
        public Response() { }

        #region Public Properties
        public TResult Result { get; set; }
        #endregion

        #region Public Methods
        public override ResponseResult GetResult() => this.Result;
        /// <summary>
        /// Appends the result's text only when a result exists.
        /// </summary>
        public override string ToString() => base.ToString() + (this.Result != null ? "/Result [" + (this.Result?.ToString() ?? String.Empty) + "]" : String.Empty);
        #endregion
    }
}
