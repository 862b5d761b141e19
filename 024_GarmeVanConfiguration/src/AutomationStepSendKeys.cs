/*
 * Pairs an element query with an array of key configurations for a send-keys step.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepSendKeys
    {
        private AutomationElementQueryConfig element;
        /// <summary>
        /// Null until set. The getter returns the stored array itself, so edits to its elements
        /// show through this object.
        /// </summary>
        private AutomationStepKeyConfig[] keys;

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

        public AutomationStepKeyConfig[] Keys
        {
            get
            {
                return keys;
            }
            set
            {
                keys = value;
            }
        }
    }
}
