/*
 * Immutable snapshot of auto-registration state: whether login data exists, how many attempts
 * failed, and whether registration is running, all fixed at construction.
 */
namespace GarmeVan.SiteRemote
{
    public sealed class AutoRegistrationStatus
    {
        public AutoRegistrationStatus(bool loginDataAvailable, int failedCount, bool registrationRunning)
        {
            this.LoginDataAvailable = loginDataAvailable;
            this.FailedCount = failedCount;
            this.RegistrationRunning = registrationRunning;
        }
        public int FailedCount { get; }

        public bool LoginDataAvailable { get; }

        public bool RegistrationRunning { get; }
    }
}
