/*
 * Holds a single enabled flag for the reduce-work-area menu, which defaults to false.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AccessibilityReduceWorkAreaConfig
    {

        private Boolean enabled;

        public Boolean Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

    }
}
