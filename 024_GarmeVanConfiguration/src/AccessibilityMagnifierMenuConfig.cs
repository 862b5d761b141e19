/*
 * Stores an enabled switch, an array of magnification factors and a toggle flag for a magnifier
 * menu. Nothing is checked when these values are set.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AccessibilityMagnifierMenuConfig
    {

        private Boolean enabled;

        public Boolean Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        /// <summary>
        /// The array is stored by reference and not copied, so later changes to the caller's array
        /// show up here. It is null until set.
        /// </summary>
        private Double[] factors;

        public Double[] Factors
        {
            get { return this.factors; }
            set { this.factors = value; }
        }

        private Boolean toggleMagnifier;

        public Boolean ToggleMagnifier
        {
            get { return this.toggleMagnifier; }
            set { this.toggleMagnifier = value; }
        }

    }
}
