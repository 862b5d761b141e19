/*
 * Holds seven independent boolean flags for a color filter menu: one enabled switch and six filter
 * options. Each property stores and returns its value with no validation or side effects.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AccessibilityColorFilterMenuConfig
    {

        /// <summary>
        /// Every flag defaults to false until assigned, and nothing in this class prevents several
        /// filter flags from being true at the same time.
        /// </summary>
        private Boolean deuteranopia;

        public Boolean Deuteranopia
        {
            get { return this.deuteranopia; }
            set { this.deuteranopia = value; }
        }

        /// <summary>
        /// Enabled is kept as a separate field from the filter flags, so the flags keep their
        /// values whether it is true or false.
        /// </summary>
        private Boolean enabled;

        public Boolean Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        private Boolean greyscale;

        public Boolean Greyscale
        {
            get { return this.greyscale; }
            set { this.greyscale = value; }
        }

        private Boolean greyscaleInverted;

        public Boolean GreyscaleInverted
        {
            get { return this.greyscaleInverted; }
            set { this.greyscaleInverted = value; }
        }

        private Boolean invert;

        public Boolean Invert
        {
            get { return this.invert; }
            set { this.invert = value; }
        }

        private Boolean protanopia;

        public Boolean Protanopia
        {
            get { return this.protanopia; }
            set { this.protanopia = value; }
        }

        private Boolean tritanopia;

        public Boolean Tritanopia
        {
            get { return this.tritanopia; }
            set { this.tritanopia = value; }
        }

    }
}
