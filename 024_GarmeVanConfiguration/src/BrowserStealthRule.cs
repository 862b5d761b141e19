using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The configuration for one stealth rule.
    /// </summary>
    public class BrowserStealthRule
    {
        /// <summary>
        /// Gets or sets if this stealth rule should be applied automatically.
        /// </summary>
        public bool Apply { get; set; }

        /// <summary>
        /// Gets or sets the filter for the stealth rule.
        /// </summary>
        public UrlFilter Filter { get; set; }
    }
	
}
