/*
 * Reports a client job's id, progress, outcome, execution state and error details back over
 * JSON-RPC. FromClientJob copies these fields one to one from an IClientJob.
 */
using Newtonsoft.Json;
using Dralevio.Framework.JsonRpc;
using Dralevio.Longinus.Common;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    internal class NextJobResult : ResponseResult
    {
        public NextJobResult()
        {
        }

        [JsonProperty( PropertyName = "jobId" )]
        public string JobId { get; set; }

        [JsonProperty( PropertyName = "progress" )]
        public int Progress { get; set; }

        [JsonProperty( PropertyName = "result" )]
        public e_JobResult Result { get; set; }

        [JsonProperty( PropertyName = "errorCode" )]
        public int ErrorCode { get; set; }

        [JsonProperty( PropertyName = "state" )]
        public e_JobExecutionState State { get; set; }

        [JsonProperty( PropertyName = "errorMessage" )]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Not written to JSON; any Result other than Success counts as failed, not just one
        /// specific failure value.
        /// </summary>
        [JsonIgnore]
        public bool IsFailed => Result != e_JobResult.Success;

        /// <summary>
        /// The job argument must not be null, since its members are read without a check; its
        /// JobIdx becomes JobId.
        /// </summary>
        internal static NextJobResult FromClientJob( IClientJob nextJob )
        {
            return new NextJobResult
            {
                    JobId = nextJob.JobIdx,
                    Progress = nextJob.Progress,
                    Result = nextJob.Result,
                    ErrorCode = nextJob.ErrorCode,
                    ErrorMessage = nextJob.ErrorMessage,
                    State = nextJob.State,
            };
        }

        public override string ToString()
        {
            return $"{JobId} - {Result}/{State}";
        }
    }
}
