/*
 * Wraps the element query that a click step targets. Element is null until assigned, and nothing
 * here creates it.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepClick
    {
        private AutomationElementQueryConfig element;

        public AutomationElementQueryConfig Element
        {
            get
            {
                return element;
            }
            set
            {
                element = value;
            }
        }
    }
}
