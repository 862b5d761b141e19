namespace GarmeVan.SiteRemote
{
    public sealed partial class JobService
    {
        // Relative routes of the remote client's Jobs controller: new jobs by method prefix, and the job's answer.
        private const string MethodNamePollJob = "Jobs/KIOSK_";
        private const string MethodNamePollPartnerJob = "Jobs/DEFERRED_";
        private const string MethodNameSetJobResponse = "Jobs/SetResponse";

        public JobService(IRemoteClientPortResolver resolver) : base(resolver)
        {
        }
    }
}
