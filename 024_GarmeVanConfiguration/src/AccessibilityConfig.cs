/*
 * Acts as a root settings object that groups four nested sections: the accessibility menu,
 * magnifier, screen reader and work-area reducer. Each section is exposed through a plain get/set
 * property.
 */
namespace GarmeVan.Configuration
{
    public class AccessibilityConfig
    {

        /// <summary>
        /// Each section reference is null until it is assigned, so reading a nested value through
        /// an unset section throws a NullReferenceException.
        /// </summary>
        private AccessibilityMenuConfig accessibilityMenu;

        public AccessibilityMenuConfig AccessibilityMenu
        {
            get { return this.accessibilityMenu; }
            set { this.accessibilityMenu = value; }
        }

        private MagnifierConfig magnifier;

        public MagnifierConfig Magnifier
        {
            get { return this.magnifier; }
            set { this.magnifier = value; }
        }

        private ScreenReaderConfig screenReader;

        public ScreenReaderConfig ScreenReader
        {
            get { return this.screenReader; }
            set { this.screenReader = value; }
        }

        private WorkAreaReducerConfig workAreaReducer;

        public WorkAreaReducerConfig WorkAreaReducer
        {
            get { return this.workAreaReducer; }
            set { this.workAreaReducer = value; }
        }

    }
}
