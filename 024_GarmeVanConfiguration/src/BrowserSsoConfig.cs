using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The SSO settings.
    /// </summary>
    public class BrowserSsoConfig
    {
        /// <summary>
        /// Gets or sets the allowed urls for SSO propagation via header.
        /// </summary>
        public UrlFilter[] AllowedUrls { get; set; }

        /// <summary>
        /// Gets or sets if the SSO token should be propagated via header.
        /// </summary>
        public bool Enabled { get; set; }
    }
	
}
