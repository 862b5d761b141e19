using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The browser UI settings.
    /// </summary>
    public class BrowserUiConfig
    {
        /// <summary>
        /// Gets or sets the custom buttons.
        /// </summary>
        public ExecuteActionConfig[] CustomButtons { get; set; }

        /// <summary>
        /// Gets or sets if the address bar search suggestions should be shown.
        /// </summary>
        public bool? EnableSuggestions { get; set; }

        /// <summary>
        /// Gets or sets the layout of the browser.
        /// </summary>
        public BrowserLayout? Layout { get; set; }

        /// <summary>
        /// Gets or sets if the address bar should be shown.
        /// </summary>
        public bool? ShowAddress { get; set; }
        
        /// <summary>
        /// Gets or sets if the AdminDialog button should be shown.
        /// </summary>
        public bool? ShowAdminDialogButton { get; set; }

        /// <summary>
        /// Gets or sets if the back button should be shown.
        /// </summary>
        public bool? ShowBackButton { get; set; }

        /// <summary>
        /// Gets or sets if the close window button should be shown.
        /// </summary>
        public bool? ShowCloseWindowButton { get; set; }

        /// <summary>
        /// Gets or sets if the downloads button should be shown.
        /// </summary>
        public bool? ShowDownloadsButton { get; set; }

        /// <summary>
        /// Gets or sets if the forward button should be shown.
        /// </summary>
        public bool? ShowForwardButton { get; set; }

        /// <summary>
        /// Gets or sets if the tab list hide button should be shown.
        /// </summary>
        public bool? ShowHideTabBarButton { get; set; }

        /// <summary>
        /// Gets or sets if the home button should be shown.
        /// </summary>
        public bool? ShowHomeButton { get; set; }

        /// <summary>
        /// Gets or sets if the languages button should be shown.
        /// </summary>
        public bool? ShowLanguagesButton { get; set; }

        /// <summary>
        /// Gets or sets if the logout button should be shown.
        /// </summary>
        public bool? ShowLogoutButton { get; set; }

        /// <summary>
        /// Gets or sets if the new window button should be shown.
        /// </summary>
        public bool? ShowNewWindowButton { get; set; }

        /// <summary>
        /// Gets or sets if the print button should be shown.
        /// </summary>
        public bool? ShowPrintButton { get; set; }

        /// <summary>
        /// Gets or sets if the page load progress should be shown in the address bar.
        /// </summary>
        public bool? ShowProgressBar { get; set; }

        /// <summary>
        /// Gets or sets if the reload button should be shown.
        /// </summary>
        public bool? ShowReloadButton { get; set; }

        /// <summary>
        /// Gets or sets if the restart button should be shown.
        /// </summary>
        public bool? ShowRestartButton { get; set; }

        /// <summary>
        /// Gets or sets if the search button should be shown.
        /// </summary>
        public bool? ShowSearchButton { get; set; }

        /// <summary>
        /// Gets or sets if the shutdown button should be shown.
        /// </summary>
        public bool? ShowShutdownButton { get; set; }

        /// <summary>
        /// Gets or sets if the stop button should be shown.
        /// </summary>
        public bool? ShowStopButton { get; set; }

        /// <summary>
        /// Gets or sets if the tab list should be shown.
        /// </summary>
        public bool? ShowTabBar { get; set; }

        /// <summary>
        /// Gets or sets if the fullscreen button should be shown.
        /// </summary>
        public bool? ShowToggleFullscreenButton { get; set; }


        /// <summary>
        /// Gets or sets if the toolbar should be shown.
        /// </summary>
        public bool? ShowToolBar { get; set; }

        /// <summary>
        /// Gets or sets if the virtual keyboard button should be shown.
        /// </summary>
        public bool? ShowVirtualKeyboardToggleButton { get; set; }

        /// <summary>
        /// Gets or sets if the windows logout button should be shown.
        /// </summary>
        public bool? ShowWindowsLogoutButton { get; set; }

        /// <summary>
        /// Gets or sets if the windows restart button should be shown.
        /// </summary>
        public bool? ShowWindowsRestart { get; set; }

        /// <summary>
        /// Gets or sets if the windows shutdown button should be shown.
        /// </summary>
        public bool? ShowWindowsShutdown { get; set; }

        /// <summary>
        /// Gets or sets if the zoom button should be shown.
        /// </summary>
        public bool? ShowZoomButton { get; set; }
    }
	
}
