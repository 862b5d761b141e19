using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.JobSystem
{
    [System.Serializable]
    [DataContract(Name = "JobInfo")]
    public class k_JobInfo
    {
        public k_JobInfo()
        {
        }

        public k_JobInfo(k_JobPacket ak_JobPacket)
        {
            Job = ak_JobPacket.Job;
            TimeoutDateUtc = DateTime.UtcNow.Add(ak_JobPacket.Timeout);
        }

        /// <summary>
        ///     Yes, this is a deadline in UTC. It seems to be a good idea to store the timeout
        ///     as a deadline, because the whole point is to ensure a point in time after which
        ///     the request is no longer processed.
        /// </summary>
        [DataMember]
        [TypeConverter(typeof(DateTimeConverter))]
        public DateTime TimeoutDateUtc
        {
            get;
            set;
        }

        /// <summary>
        ///     The actual job, which contains all the required information to process the
        ///     request
        /// </summary>
        [DataMember]
        public k_Job Job
        {
            get;
            set;
        }
    }
}
