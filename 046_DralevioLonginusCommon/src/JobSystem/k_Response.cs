/*
 * A job response that holds either a result dictionary or an error, never both: each setter throws
 * InvalidOperationException if the other side is already non-null. Setting null is always allowed,
 * so a response can switch from result to error by clearing the result first.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.JobSystem
{
    [System.Serializable]
    [DataContract(Name = "Response")]
    public class k_Response
    {
        private Dictionary<string, string> mk_Result;
        private k_Error mk_Error;

        [DataMember]
        public string Id
        {
            get; set;
        }

        [DataMember]
        public Dictionary<string, string> Result
        {
            get
            {
                return mk_Result;
            }
            set
            {
                // Either order of assignment is checked. Whichever of Result and Error is set
                // second with a non-null value throws, including during deserialization.
                if (value != null && Error != null)
                    throw new InvalidOperationException("The response does already contain error information. You cannot set a result.");
                mk_Result = value;
            }
        }

        [DataMember]
        public k_Error Error
        {
            get
            {
                return mk_Error;
            }
            set
            {
                if (value != null && Result != null)
                    throw new InvalidOperationException("The response does already contain a result. You cannot set an error.");
                mk_Error = value;
            }
        }
    }
}
