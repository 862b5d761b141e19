/*
 * Reports one job's status to the server: id, progress, result, error code and message, and state.
 * The constructor copies these from an IClientJob and turns Result and State into their ToString
 * text. The parameterless constructor is for deserialization.
 */
using Newtonsoft.Json;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
  [JsonObject]
  internal class JobResult
  {
    public JobResult() { }

    public JobResult( IClientJob job )
    {
      JobId = job.JobIdx;
      Progress = job.Progress;
      Result = job.Result.ToString();
      ErrorMessage = job.ErrorMessage;
      ErrorCode = job.ErrorCode;
      State = job.State.ToString();
    }

    [JsonProperty( PropertyName = "errorCode" )]
    public int ErrorCode { get; set; }

    [JsonProperty( PropertyName = "errorMessage" )]
    public string? ErrorMessage { get; set; }

    [JsonProperty( PropertyName = "jobId" )]
    public string JobId { get; set; }

    [JsonProperty( PropertyName = "progress" )]
    public int Progress { get; set; }

    [JsonProperty( PropertyName = "result" )]
    public string? Result { get; set; }

    [JsonProperty( PropertyName = "state" )]
    public string? State { get; set; }
  }
}
