/*
 * Carries a script string and a timeout in milliseconds, neither of them validated. The timeout
 * starts at 0.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepExecuteScript
    {
        private string script;
        /// <summary>
        /// Stored as a double, so fractional milliseconds such as 1.5 are kept exactly as given.
        /// </summary>
        private double timeoutInMs;

        public string Script
        {
            get
            {
                return script;
            }
            set
            {
                script = value;
            }
        }

        public double TimeoutInMs
        {
            get
            {
                return timeoutInMs;
            }
            set
            {
                timeoutInMs = value;
            }
        }
    }
}
