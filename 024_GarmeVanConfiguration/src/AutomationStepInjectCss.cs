/*
 * Holds one CSS string for an injection step. It is null until assigned and is stored unchanged.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepInjectCss
    {
        private string css;

        public string Css
        {
            get
            {
                return css;
            }
            set
            {
                css = value;
            }
        }
    }
}
