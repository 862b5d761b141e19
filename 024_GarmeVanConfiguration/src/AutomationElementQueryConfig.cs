/*
 * Holds the settings for locating an element: a CSS query string, a script query string, a flag
 * about waiting for DOM changes and a timeout in milliseconds. Both queries may be set at once,
 * and nothing here chooses between them.
 */
namespace GarmeVan.Configuration
{
    public class AutomationElementQueryConfig
    {
        private string cssQuery;
        private bool dontWaitForDomChanges;
        private string scriptQuery;
        /// <summary>
        /// Defaults to 0 and is stored without range checks, so negative or NaN values pass through
        /// unchanged.
        /// </summary>
        private double timeoutInMs;

        public string CssQuery
        {
            get
            {
                return cssQuery;
            }
            set
            {
                cssQuery = value;
            }
        }

        public bool DontWaitForDomChanges
        {
            get
            {
                return dontWaitForDomChanges;
            }
            set
            {
                dontWaitForDomChanges = value;
            }
        }

        public string ScriptQuery
        {
            get
            {
                return scriptQuery;
            }
            set
            {
                scriptQuery = value;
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
