/*
 * Holds an array of fullscreen rules and an optional taskbar flag. Rules is null until assigned.
 */
namespace GarmeVan.Configuration
{
    public class BrowserConditionalFullscreenConfig
    {
        /// <summary>
        /// Nullable, so null means the setting was left unspecified, which is distinct from an
        /// explicit false.
        /// </summary>
        private bool? hideTaskbar;
        private BrowserFullscreenRule[] rules;

        public bool? HideTaskbar
        {
            get
            {
                return hideTaskbar;
            }
            set
            {
                hideTaskbar = value;
            }
        }

        public BrowserFullscreenRule[] Rules
        {
            get
            {
                return rules;
            }
            set
            {
                rules = value;
            }
        }
    }
}
