/*
 * Pairs a k_JobInfo with a k_Response in one holder that carries no data contract attributes.
 */
namespace Dralevio.Longinus.Common.JobSystem
{
    public class k_JobInfoResponse
    {
        public k_JobInfo JobInfo
        {
            get; set;
        }
        public k_Response Response
        {
            get; set;
        }
    }
}
