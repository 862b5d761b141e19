using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The PDF viewer settings.
    /// </summary>
    public class BrowserPdfViewerConfig
    {
        /// <summary>
        /// Gets or sets the visibility of the embedded PDF viewer UI.
        /// </summary>
        public PdfViewerUiConfig EmbeddedVisibility { get; set; }

        /// <summary>
        /// Gets or sets if the legacy print frame should be used instead of print.js.
        /// </summary>
        public bool UseLegacyPrint { get; set; }

        /// <summary>
        /// Gets or sets the visibility of the PDF viewer UI.
        /// </summary>
        public PdfViewerUiConfig Visibility { get; set; }
    }
	
}
