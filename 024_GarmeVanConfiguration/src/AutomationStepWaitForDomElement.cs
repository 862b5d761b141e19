/*
 * Wraps the element query that a wait-for-element step targets. Element stays null until assigned.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepWaitForDomElement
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
