/*
 * Serializable job record holding an id, a method name and string parameters; k_JobInfo and
 * k_JobPacket wrap it with a deadline or a timeout.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.JobSystem
{
    [System.Serializable]
    [DataContract(Name = "Job")]
    public class k_Job
    {
        [DataMember]
        public string Id
        {
            get; set;
        }

        [DataMember]
        public string Method
        {
            get; set;
        }

        [DataMember]
        public Dictionary<string, string> Params
        {
            get; set;
        }
    }
}
