using System.Windows.Forms;

namespace GarmeVan.Configuration
{
    /// <summary>
    /// The browser permission settings.
    /// </summary>
    public class BrowserPermissionsConfig
    {
        /// <summary>
        /// Gets or sets if the site is allowed to change to fullscreen.
        /// </summary>
        public bool Fullscreen { get; set; }

        /// <summary>
        /// Gets or sets if the site is allowed to request your geolocation.
        /// </summary>
        public bool Geolocation { get; set; }

        /// <summary>
        /// Gets or sets if the site is allowed to use your camera and microphone.
        /// </summary>
        public bool Media { get; set; }

        /// <summary>
        /// Gets or sets if the site is allowed to open MIDI connections with support for system exclusive messages.
        /// </summary>
        public bool MidiSysex { get; set; }

        /// <summary>
        /// Gets or sets if the site is allowed to send notifications.
        /// </summary>
        public bool Notifications { get; set; }

        /// <summary>
        /// Gets or sets if the site is allowed to open external protocols where GarmeVan has no permission to make it safe for browser use.
        /// </summary>
        public bool OpenExternal { get; set; }

        /// <summary>
        /// Gets or sets if the site is allowed to trap your mouse inside a window.
        /// </summary>
        public bool PointerLock { get; set; }

        /// <summary>
        /// Gets or sets if the site is allowed to use sensors which might include location, orientation, motion, or light.
        /// </summary>
        public bool Sensors { get; set; }
    }
	
}
