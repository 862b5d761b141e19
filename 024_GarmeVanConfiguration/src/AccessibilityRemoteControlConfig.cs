/*
 * Holds a single enabled flag for remote control, which defaults to false.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AccessibilityRemoteControlConfig
    {

        private Boolean enabled;

        public Boolean Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

    }
}
