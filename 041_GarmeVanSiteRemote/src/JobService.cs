/*
 * Polls a local job service for pending jobs and reports each job's outcome back, using the HTTP
 * plumbing of its base class. PollGarmeVanJob queries two endpoints in turn and converts the
 * returned jobs into Job objects. SendJobError and SendJobResult post a SetJobResponseRequest to
 * one shared response endpoint. Failures are caught rather than thrown: polling returns whatever
 * it gathered, and the send methods log to both the LogGenerated event and an NLog logger before
 * returning false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.SiteRemote;
using GarmeVan.Remote.Client.Grpc.ApplicationJobs;

namespace GarmeVan.SiteRemote
{
    public sealed partial class JobService : HttpServiceClientBase, IJobService, ILogGenerator
    {
        #region IJobService

        /// <summary>
        /// Any exception ends polling silently: if the second endpoint fails, the jobs from the
        /// first are kept; if the first fails, an empty list is returned.
        /// </summary>
        public IEnumerable<Job> PollGarmeVanJob()
        {
            IEnumerable<GarmeVan.SiteRemote.Job> newJobs = default;
            var jobs = new List<GarmeVan.SiteRemote.Job>();

            try
            {
                newJobs = PollJob(new Uri(BaseHostUrl, MethodNamePollJob));
                // AddRange enumerates the lazy result of PollJob inside the try, so errors while
                // converting jobs are caught here too.
                jobs.AddRange(newJobs);

                newJobs = PollJob(new Uri(BaseHostUrl, MethodNamePollPartnerJob));
                jobs.AddRange(newJobs);
            }
            catch (Exception) { }

            return jobs;
        }

        public bool SendJobError(string jobId, int exitCode, string message)
        {
            try
            {
                // The process exit code becomes the error code, and the result map is left empty.
                var response = new SetJobResponseRequest
                {
                    Response = new JobResponse
                    {
                        Id = jobId,
                        Error = new GarmeVan.Remote.Client.Grpc.ApplicationJobs.Error
                        {
                            Code = exitCode,
                            Message = message,
                        }
                    }
                };

                var methodUrl = new Uri(BaseHostUrl, MethodNameSetJobResponse);
                Execute(() => HttpClient.PostAsJsonAsync(methodUrl, response, JsonSerializerOptions));
                // True only means the POST finished with a success status within the timeout.
                return true;
            }
            catch (Exception exception)
            {
                // The event receives the flattened exception text at Error level, but only if
                // something subscribed; NLog receives the exception at Info level.
                Log(LogLevel.Error, "Error sending job response for " + jobId + Environment.NewLine + TaskExtensions.GetFlatExceptionText(exception));
                Logger.Info(exception, "Job service returned error {0} for {1}", exception.Message, jobId);
                return false;
            }
        }

        public bool SendJobResult(string jobId, Dictionary<string, string> result)
        {
            try
            {
                var response =
                    new SetJobResponseRequest
                    {
                        Response = new JobResponse
                        {
                            Id = jobId,
                        }
                    };

                // A null result is skipped, so the response then carries only the job id.
                if (result != null)
                {
                    response.Response.Result.Add(result);
                }

                var methodUrl = new Uri(BaseHostUrl, MethodNameSetJobResponse);
                Execute(() => HttpClient.PostAsJsonAsync(methodUrl, response, JsonSerializerOptions));
                return true;
            }
            catch (Exception exception)
            {
                Log(LogLevel.Error, "Error sending job response for " + jobId + Environment.NewLine + TaskExtensions.GetFlatExceptionText(exception));
                Logger.Info(exception, "Job service returned error {0} for {1}", exception.Message, jobId);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Shared by all instances under a fixed logger name.
        /// </summary>
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("Site Remote - Job Service");

        private event LogGeneratedEventHandler logGenerated;

        /// <summary>
        /// Explicit accessors forward to the private field so Log can read the current subscriber
        /// list.
        /// </summary>
        public event LogGeneratedEventHandler LogGenerated
        {
            add => this.logGenerated += value;
            remove => this.logGenerated -= value;
        }

        private IEnumerable<GarmeVan.SiteRemote.Job> PollJob(Uri methodUrl)
        {
            var jobs = Execute(() => HttpClient.GetFromJsonAsync<GetResponse>(methodUrl, JsonSerializerOptions)).Jobs;

            // The mapping is lazy and runs when the caller enumerates; new(job.Parameters) copies
            // the parameters into a fresh Dictionary.
            return jobs.Select(job
                 => new GarmeVan.SiteRemote.Job()
                 {
                     Id = job.Id,
                     Method = job.Method,
                     Params = new(job.Parameters),
                 }
            );
        }

        private void Log(LogLevel level, string text)
        {
            // Reading the delegate into a local once means an unsubscribe between the null check
            // and the call cannot lead to invoking null.
            var logEventHandler = this.logGenerated;
            if (logEventHandler == null)
            {
                return;
            }

            // The level is cast to the common contracts' LogLevel, and the entry's source is the
            // name of the type that declares this method.
            var logEntry = LogEntry.Create((GarmeVan.Common.Contracts.Logger.LogLevel)level, text, MethodBase.GetCurrentMethod()?.DeclaringType.Name, LogType.Any);
            logEventHandler(logEntry);
        }
    }
}
