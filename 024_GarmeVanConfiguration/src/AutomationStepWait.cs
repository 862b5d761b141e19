/*
 * Holds a wait duration in milliseconds as a double. It defaults to 0 and is stored without
 * checks.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepWait
    {
        private double timeInMs;

        public double TimeInMs
        {
            get
            {
                return timeInMs;
            }
            set
            {
                timeInMs = value;
            }
        }
    }
}
