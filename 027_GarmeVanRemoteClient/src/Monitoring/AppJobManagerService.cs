/*
 * Serves the job pool to gRPC callers. Get lists the pool's not-yet-sent jobs whose method matches
 * a prefix, MarkJobAsReceived marks the given ids as sent, and SetJobResponse converts an incoming
 * result or error into the pool's response type and stores it. In the expected order, a caller
 * polls with Get, acknowledges the jobs it received, and later posts each job's response.
 */
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Common.JobSystem;
using GarmeVan.Remote.Client.Grpc.ApplicationJobs;

namespace GarmeVan.Remote.Client.Monitoring;

public class AppJobManagerService : AppJobManager.AppJobManagerBase
{
    private static readonly ILogger Log = LoggerFactory.Default.Create("Monitoring.JobService");

    private readonly IJobPool jobPool;

    public AppJobManagerService(IJobPool jobPool)
        => this.jobPool = jobPool;

    public override Task<GetResponse> Get(GetRequest request, global::Grpc.Core.ServerCallContext context)
    {
        // Only jobs in the NotSent state are selected, so jobs acknowledged through
        // MarkJobAsReceived are excluded from later calls.
        var jobs = jobPool
                  .GetJobInfos(request.MethodPrefix, e_JobStateSelection.NotSent)
                  .Select(jobInfo =>
                          {
                              var job = new Job
                                        {
                                            Id = jobInfo.Job.Id,
                                            Method = jobInfo.Job.Method,
                                        };
                              if (jobInfo.Job.Params != null)
                              {
                                  // A non-null Params value is added as a single entry. When
                                  // Params is null, the parameter list stays empty.
                                  job.Parameters.Add(jobInfo.Job.Params);
                              }

                              return job;
                          })
                  .ToList();
        var reply = new GetResponse();
        reply.Jobs.AddRange(jobs);
        return Task.FromResult(reply);
    }

    public override Task<MarkJobAsReceivedResponse> MarkJobAsReceived(MarkJobAsReceivedRequest request, global::Grpc.Core.ServerCallContext context)
    {
        foreach (string id in request.Ids)
        {
            // Each id is marked on its own, so a duplicate id is marked twice.
            jobPool.MarkAsSent(id);
        }

        return Task.FromResult(new MarkJobAsReceivedResponse());
    }

    public override Task<SetJobResponseResponse> SetJobResponse(SetJobResponseRequest request, global::Grpc.Core.ServerCallContext context)
    {
        var response = request.Response;
        k_Error? error = null;
        // In a Protocol Buffers message, an unset message field reads as null, so a null Error
        // here means the caller reported success.
        if (response.Error != null)
        {
            error = new k_Error
                    {
                        Code = response.Error.Code,
                        Data = new Dictionary<string, string>(response.Error.Data), // convert google Protocol containers to .NET ones.
                        Message = response.Error.Message,
                    };
        }

        var jobResponse = new k_Response
                          {
                              Id = response.Id,
                              Error = error,
                              Result = error == null
                                           ? new Dictionary<string, string>(response.Result)
                                           : null,
                          };
        Log.Info("Job response received. {0}.", jobResponse.ToJson());
        // The response is logged as JSON before it is handed to the pool.
        jobPool.AddResponse(jobResponse);
        return Task.FromResult(new SetJobResponseResponse());
    }
}
