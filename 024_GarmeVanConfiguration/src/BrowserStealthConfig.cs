using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The stealth settings for websites.
    /// </summary>
    public class BrowserStealthConfig
    {
        /// <summary>
        /// Gets or sets if the error output to the console should be sanitized.
        /// </summary>
        public BrowserStealthRule[] ConsoleErrorSanitize { get; set; }

        /// <summary>
        /// Gets or sets if the detection for iframe.contentWindow should be circumvented.
        /// </summary>
        public BrowserStealthRule[] IframeContentWindow { get; set; }

        /// <summary>
        /// Gets or sets if a realistic list of languages should be spoofed for detection.
        /// </summary>
        public BrowserStealthRule[] NavigatorLanguages { get; set; }

        /// <summary>
        /// Gets or sets the Sneaky configuration.
        /// </summary>
        public SneakyConfig Sneaky { get; set; }
    }
	
}
