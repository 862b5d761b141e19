/*
 * Groups the window-management settings: area restriction rules, block rules under Filters,
 * presets, a post-creation check delay and on/off flags. It holds data only.
 */
namespace GarmeVan.Configuration
{


    public class WindowManagemementConfig
    {
        public WindowAreaRestrictionRule[] AreaRestrictionRules { get; set; }

        public double CheckAfterCreationDelayInSeconds { get; set; }

        public bool Enabled { get; set; }

        public WindowBlockRule[] Filters { get; set; }

        public WindowManagementPresetConfig Presets { get; set; }

        public bool RestrictToMainArea { get; set; }

        public bool ShowBlockDialog { get; set; }
    }
}
