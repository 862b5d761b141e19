using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The browser keyboard shortcut settings.
    /// </summary>
    public class BrowserKeyboardShortcutsConfig
    {
        /// <summary>
        /// Gets or sets the key and modifier to close the current tab.
        /// </summary>
        public BrowserKeyboardShortcut CloseTab { get; set; }

        /// <summary>
        /// Gets or sets if the keyboard shortcuts are enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to navigate backwards.
        /// </summary>
        public BrowserKeyboardShortcut NavigateBack { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to navigate forward.
        /// </summary>
        public BrowserKeyboardShortcut NavigateForward { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to open a new tab.
        /// </summary>
        public BrowserKeyboardShortcut NewTab { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to go to the next tab
        /// </summary>
        public BrowserKeyboardShortcut NextTab { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to go to the previous tab
        /// </summary>
        public BrowserKeyboardShortcut PreviousTab { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to show/hide the builtin search
        /// </summary>
        public BrowserKeyboardShortcut ToggleSearch { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to zoom in the document.
        /// </summary>
        public BrowserKeyboardShortcut ZoomIn { get; set; }

        /// <summary>
        /// Gets or sets the key and modifier to zoom out the document.
        /// </summary>
        public BrowserKeyboardShortcut ZoomOut { get; set; }
    }
	
}
