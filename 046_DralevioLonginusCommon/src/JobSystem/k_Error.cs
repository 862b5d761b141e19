using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.JobSystem
{
    /// <summary>
    ///  Every JSON RPC error object MUST contain a "code" attribute and a "message" attribute.
    /// </summary>
    [System.Serializable]
    [DataContract(Name = "Error")]
    public class k_Error
    {
        /// <summary>
        /// A number as much as possible specific to a certain error. The only exception between these two is ‑32099 to ‑32000 which are reserved for implementation-defined server-errors.
        /// </summary>
        [DataMember]
        public int Code
        {
            get; set;
        }

        /// <summary>
        ///  A message wherein the description would be something short and as much as possible should be common for the same mistake. Descriptions longer than 80 characters should not be used. It might also be advisable to reserve some code numbers for special uses like authentication errors.
        /// </summary>
        [DataMember]
        public string Message
        {
            get; set;
        }

        /// <summary>
        /// Optional information about the error.
        /// </summary>
        [DataMember]
        public Dictionary<string, string> Data
        {
            get; set;
        }
    }
}
