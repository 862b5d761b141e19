/*
 * Carries a job with a relative timeout instead of the absolute UTC deadline that k_JobInfo keeps.
 * The two types' constructors convert in each direction using the current UTC time.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.JobSystem
{
    [System.Serializable]
    [DataContract(Name = "JobPacket")]
    public class k_JobPacket
    {
        public k_JobPacket()
        {
        }

        public k_JobPacket(k_JobInfo ak_JobInfo)
        {
            if (null == ak_JobInfo)
                throw new ArgumentNullException("ak_JobInfo");
            Job = ak_JobInfo.Job;
            // This is the time left until the deadline. It is negative once the deadline has
            // passed; a deadline 5 s ago gives -00:00:05.
            Timeout = ak_JobInfo.TimeoutDateUtc.Subtract(DateTime.UtcNow);
        }

        [DataMember]
        [TypeConverter(typeof(TimeSpanConverter))]
        public TimeSpan Timeout
        {
            get;
            set;
        }


        [DataMember]
        public k_Job Job
        {
            get;
            set;
        }
    }
}
