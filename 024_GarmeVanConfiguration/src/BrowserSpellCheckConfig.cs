using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The spell check settings.
    /// </summary>
    public class BrowserSpellCheckConfig
    {
        /// <summary>
        /// Gets or sets if the builtin spell checker should be enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }
	
}
