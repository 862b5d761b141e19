/*
 * Holds the element query and the value for a set-input step.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepSetInputValue
    {
        private AutomationElementQueryConfig element;
        /// <summary>
        /// Typed as object, so any value can be stored. The property uses this.value because the
        /// bare word value is the setter's argument.
        /// </summary>
        private object value;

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

        public object Value
        {
            get
            {
                return this.value;
            }
            set
            {
                this.value = value;
            }
        }
    }
}
