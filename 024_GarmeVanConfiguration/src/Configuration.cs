/*
 * Plain configuration data types that only hold values: nothing here checks, clamps or relates
 * fields, so units, ranges and consistency are left to the code that reads them. Classes nest by
 * reference, for example ApplicationConfig holds ApplicationStartParameters with one slot per
 * application kind, and AdBlockConfig holds an array of AdBlockRuleSetConfig. Only
 * ApplicationConfig sets defaults; elsewhere references and nullable members start as null,
 * numbers at zero and bools at false.
 */
namespace GarmeVan.Configuration
{
    /// <summary>
    /// Each property wraps an explicit private field, but the accessors add no logic, so it behaves
    /// like auto-properties.
    /// </summary>
    public class AccessibilitySoundConfig
    {
        bool changePlaybackDevice;

        public bool ChangePlaybackDevice { get => changePlaybackDevice; set => changePlaybackDevice = value; }
        bool changeVolume;

        public bool ChangeVolume { get => changeVolume; set => changeVolume = value; }
        bool enabled;

        public bool Enabled { get => enabled; set => enabled = value; }
    }
    public class ActivityTrackerConfig
    {
        public string[] ActivitySensors { get; set; }
        /// <summary>
        /// The three times are independent longs; nothing here orders WarningTimeInSeconds against
        /// the two timeouts or requires positive values.
        /// </summary>
        public long ActivityTimeoutInSeconds { get; set; }
        public long IdleTimeoutInSeconds { get; set; }
        public bool PerformLogout { get; set; }
        public bool ShowWarning { get; set; }
        public long WarningTimeInSeconds { get; set; }
    }

    public class AdBlockConfig
    {
        /// <summary>
        /// This step count and the delay below are doubles, so fractional values pass through
        /// unchanged.
        /// </summary>
        public double CssRulesPerInjectionStep { get; set; }
        public string ElementHidingCssRule { get; set; }
        public AdBlockRuleSetConfig[] RuleSets { get; set; }
        public double TimeoutInMsBetweenCssInjectionSteps { get; set; }
    }

    public class AdBlockRuleSetConfig
    {
        public bool AllowUpdate { get; set; }
        public string DownloadUrl { get; set; }
        public string Name { get; set; }
        public string[] Rules { get; set; }
    }

    public class AdminDialogGestureConfig
    {
        public bool AllowDragCorners { get; set; }
        public bool AllowTapCorners { get; set; }
        /// <summary>
        /// Stored as a raw double; whether it is meant as 0 to 1 or 0 to 100 is not fixed here.
        /// </summary>
        public double RadiusPercentageOfScreen { get; set; }
        public AdminDialogTapGestureConfig SingleCornerTapGesture { get; set; }
    }

    public class AdminDialogKeyCombinationConfig
    {
        public bool Alt { get; set; }
        public bool Ctrl { get; set; }
        public bool Shift { get; set; }
        public long VirtualKey { get; set; }
    }

    public class AdminDialogTapGestureConfig
    {
        public bool Allow { get; set; }
        public bool Left { get; set; }
        public bool Top { get; set; }
    }

    public class AntiSabotageConfig
    {
        /// <summary>
        /// The counts are doubles, like the decay times beside them.
        /// </summary>
        public double BadWebRequestCount { get; set; }
        public double BadWebRequestDecayTimeInSeconds { get; set; }
        public double BlockedWindowCount { get; set; }
        public double BlockedWindowDecayTimeInSeconds { get; set; }
        public bool Enabled { get; set; }
        public double LockdownTimeoutInSeconds { get; set; }
    }
    public class ApplicationAuthenticationConfig
    {
        public string[] AuthorizedUserLists { get; set; }
        public string[] AuthorizedUsers { get; set; }
        public bool ApplicationAuthenticationConfigRequired { get; set; }
    }
    public class ApplicationConfig
    {
        /// <summary>
        /// WatchdogConfig and StartParameters start as fresh objects, so their members can be used
        /// right after construction without a null check; Authentication and InitialPositionRule
        /// stay null, and a setter can still put null back.
        /// </summary>
        public ApplicationConfig()
        {
            WatchdogConfig = new WatchdogConfig();
            StartParameters = new ApplicationStartParameters();
        }
        public object AdditionalData { get; set; }
        public ApplicationAuthenticationConfig Authentication { get; set; }
        public WindowAreaRestrictionRule InitialPositionRule { get; set; }
        public string Name { get; set; }
        public bool NeedsAuthorizedUser { get; set; }
        /// <summary>
        /// A public field, not a property, so code that enumerates only properties will not see it.
        /// </summary>
        public bool RemoveApplicationWhenApplicationExits;
        public ApplicationStartParameters StartParameters { get; set; }
        public WatchdogConfig WatchdogConfig { get; set; }
    }
    public class ApplicationStartParameters
    {
        public ElectronApplicationStartParameters Electron { get; set; }
        public ExecutableApplicationStartParameters Executable { get; set; }
        public HtmlApplicationParameters Html { get; set; }
        /// <summary>
        /// Nothing ties Kind to which slot below is set, so several or none may be non-null.
        /// </summary>
        public ApplicationKind Kind { get; set; }
        public NodeJsApplicationStartParameters NodeJs { get; set; }
        public UwpApplicationStartParameters Uwp { get; set; }
    }
    public class AreaConfig
    {
        public string[] Aliases { get; set; }
        public AreaType AreaType { get; set; }
        /// <summary>
        /// Nullable, so an unset value stays distinct from the enum default or zero.
        /// </summary>
        public AreaDockType? DockType { get; set; }
        public string Name { get; set; }
        public string ParentName { get; set; }
        public long? Priority { get; set; }
        public RawArea RawArea { get; set; }
        public Unit1D Size { get; set; }
    }
    public class AudioConfig
    {
        /// <summary>
        /// Kept as a plain string; an invalid pattern only shows up where it is compiled.
        /// </summary>
        public string DefaultPlaybackDeviceRegex { get; set; }
        public bool Enabled { get; set; }
        public bool IsMuted { get; set; }
        public double VolumePercentage { get; set; }
    }
}
