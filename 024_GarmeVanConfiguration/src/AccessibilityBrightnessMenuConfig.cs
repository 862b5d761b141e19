/*
 * Stores an on/off switch and an array of brightness values for a menu, with no logic beyond
 * keeping and returning them.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AccessibilityBrightnessMenuConfig
    {

        private Boolean enabled;

        public Boolean Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        /// <summary>
        /// The getter returns the same array instance the setter received, so edits through either
        /// reference change one shared array; it stays null until set.
        /// </summary>
        private Double[] values;

        public Double[] Values
        {
            get { return this.values; }
            set { this.values = value; }
        }

    }
}
