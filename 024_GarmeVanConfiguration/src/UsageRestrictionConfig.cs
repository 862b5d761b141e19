/*
 * Usage-limit settings: a session time and a warning time as long values, with switches for
 * enabling, showing the warning and starting on user activity.
 */
namespace GarmeVan.Configuration
{
    public class UsageRestrictionConfig
    {
        #region Properties

        public bool Enabled { get; set; }

        public long SessionTime { get; set; }

        public bool ShowWarning { get; set; }

        public bool StartWhenUserIsActive { get; set; }

        public long WarningTime { get; set; }
        
        #endregion
    }
}
