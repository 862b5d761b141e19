/*
 * Holds the target URL string for a navigation step. It is null until set and is not validated
 * here.
 */
namespace GarmeVan.Configuration
{
    public class AutomationStepNavigate
    {
        private string url;

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }
    }
}
