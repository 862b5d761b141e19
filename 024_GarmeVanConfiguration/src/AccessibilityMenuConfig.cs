/*
 * Describes one accessibility menu by combining per-feature sub-menu settings with its own layout
 * and display values: offset, position, symbol size and idle visibility. Like the sibling settings
 * classes, it only stores and returns values. Nested objects start as null and must be assigned
 * before their members can be read. Value-type fields start at their defaults: false for the
 * booleans and 0 for the symbol size.
 */
using System;

namespace GarmeVan.Configuration
{
    public class AccessibilityMenuConfig
    {

        /// <summary>
        /// The six sub-menu references (brightness, color filter, magnifier, reduce work area,
        /// remote control, screen reader) and the sound menu are independent and can each be null
        /// on their own.
        /// </summary>
        private AccessibilityBrightnessMenuConfig brightnessMenu;

        public AccessibilityBrightnessMenuConfig BrightnessMenu
        {
            get { return this.brightnessMenu; }
            set { this.brightnessMenu = value; }
        }

        private AccessibilityColorFilterMenuConfig colorFilterMenu;

        public AccessibilityColorFilterMenuConfig ColorFilterMenu
        {
            get { return this.colorFilterMenu; }
            set { this.colorFilterMenu = value; }
        }

        /// <summary>
        /// This flag and Enabled are stored separately, and the class does not make either one
        /// depend on the other.
        /// </summary>
        private Boolean displayWhenIdle;

        public Boolean DisplayWhenIdle
        {
            get { return this.displayWhenIdle; }
            set { this.displayWhenIdle = value; }
        }

        private Boolean enabled;

        public Boolean Enabled
        {
            get { return this.enabled; }
            set { this.enabled = value; }
        }

        private AccessibilityMagnifierMenuConfig magnifierMenu;

        public AccessibilityMagnifierMenuConfig MagnifierMenu
        {
            get { return this.magnifierMenu; }
            set { this.magnifierMenu = value; }
        }

        /// <summary>
        /// Offset and Position are held as given. Their types are defined outside this class, and
        /// no conversion or bounds check happens here.
        /// </summary>
        private Unit2D offset;

        public Unit2D Offset
        {
            get { return this.offset; }
            set { this.offset = value; }
        }

        private VirtualKeyboardFloatingPosition position;

        public VirtualKeyboardFloatingPosition Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        private AccessibilityReduceWorkAreaConfig reduceWorkAreaMenu;

        public AccessibilityReduceWorkAreaConfig ReduceWorkAreaMenu
        {
            get { return this.reduceWorkAreaMenu; }
            set { this.reduceWorkAreaMenu = value; }
        }

        private AccessibilityRemoteControlConfig remoteControl;

        public AccessibilityRemoteControlConfig RemoteControl
        {
            get { return this.remoteControl; }
            set { this.remoteControl = value; }
        }

        private AccessibilityScreenReaderMenuConfig screenReaderMenu;

        public AccessibilityScreenReaderMenuConfig ScreenReaderMenu
        {
            get { return this.screenReaderMenu; }
            set { this.screenReaderMenu = value; }
        }

        private AccessibilitySoundConfig soundMenu;

        public AccessibilitySoundConfig SoundMenu
        {
            get { return this.soundMenu; }
            set { this.soundMenu = value; }
        }

        /// <summary>
        /// The size is a 64-bit integer that starts at 0. The setter accepts any value, including
        /// negative ones, because no range is enforced.
        /// </summary>
        private Int64 symbolSize;

        public Int64 SymbolSize
        {
            get { return this.symbolSize; }
            set { this.symbolSize = value; }
        }

    }
}
