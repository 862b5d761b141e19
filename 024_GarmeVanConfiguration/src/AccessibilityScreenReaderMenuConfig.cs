/*
 * Stores two independent flags for the screen reader menu: one enables the menu and one toggles
 * the screen reader. Both default to false.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AccessibilityScreenReaderMenuConfig
    {

        private Boolean enabled;

        public Boolean Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        /// <summary>
        /// This flag is stored separately from Enabled and is not tied to it.
        /// </summary>
        private Boolean toggleScreenReader;

        public Boolean ToggleScreenReader
        {
            get { return this.toggleScreenReader; }
            set { this.toggleScreenReader = value; }
        }

    }
}
