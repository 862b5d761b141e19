/*
 * Declares a job pool. It stores job infos, each with a timeout, and responses; queries them by id
 * or by method prefix and send state; marks jobs sent; removes them; and registers callbacks that
 * receive a job, or a job with its response, for a method prefix. Unregistering takes only the
 * delegate, with no prefix. The pool is disposable.
 */
using System;
using System.Collections.Generic;
using Dralevio.Longinus.Common.JobSystem;

namespace Dralevio.Longinus.Common.JobSystem
{
    public delegate void JobReceivedHandler(k_Job ak_Job);
    public delegate void ResponseReceivedHandler(k_Job ak_Job, k_Response ak_Response);

    public interface IJobPool : IDisposable
    {
        k_JobInfo GetJobInfo(String as_Id);
        List<k_JobInfo> GetJobInfos(String as_MethodPrefix, e_JobStateSelection ae_StateSelection);
        k_JobInfoResponse GetJobInfoResponse(String as_Id);
        List<k_JobInfoResponse> GetJobInfoResponses(String as_MethodPrefix, e_JobStateSelection ae_StateSelection);
        k_Response GetResponse(String as_Id);
        List<k_Response> GetResponses(String as_MethodPrefix);

        void AddJobInfo(k_JobInfo ak_JobInfo, TimeSpan ar_InfoTimeout);
        void AddResponse(k_Response ak_Response);

        bool MarkAsSent(String as_Id);
        bool RemoveJob(String as_Id);

        void RegisterJobHandler(String as_MethodPrefix, JobReceivedHandler ak_JobHandler);
        void RegisterResponseHandler(String as_MethodPrefix, ResponseReceivedHandler ak_ResponseHandler);
        bool UnregisterJobHandler(JobReceivedHandler ak_JobHandler);
        bool UnregisterResponseHandler(ResponseReceivedHandler ak_ResponseHandler);
    }

    public enum e_JobStateSelection
    {
        /// <summary>
        /// Implicit values run from NotSent at 0 to All at 3, so the default selection is NotSent.
        /// </summary>
        NotSent = 0,
        Sent,
        ResponseAvailable,
        All
    }
}
