/*
 * Holds a cookie Name and Value, both null until set.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepCookie
    {
        private string name;
        private string value;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Value
        {
            get
            {
                return this.value;
            }
            set
            {
                // this.value selects the field, because inside the setter the bare word value
                // names the incoming argument and would shadow the field.
                this.value = value;
            }
        }
    }
}
