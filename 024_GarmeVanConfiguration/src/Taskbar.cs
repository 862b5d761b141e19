/*
 * Plain settings objects for a taskbar: TaskbarConfig holds on/off flags, nested size and clock
 * settings, and arrays of entries and per-window overrides. TaskbarSizeSettings holds four numeric
 * dimensions. TaskbarWindowOverrideConfig pairs a WindowFilter with optional colours, an icon
 * path, a title and a nullable freeze flag. Every member is a field-backed property with no
 * validation or logic, so values are stored and returned exactly as given. Defaults come only from
 * field initializers, and nested objects and arrays start null.
 */
namespace GarmeVan.Configuration
{
	public class TaskbarConfig
	{
		/// <summary>
		/// Null until assigned, like the other reference-typed fields here, so code reading
		/// ClockSettings must handle null.
		/// </summary>
		TaskbarClockSettings _clockSettings;
		/// <summary>
		/// Backs ForceWindowVisibilityWhenHidden, so the field and property names differ. This and
		/// _hideWhenUserIsIdle are the only flags that start false.
		/// </summary>
		bool _forceVisibilityWhenHidden= false;
		bool _hideWhenUserIsIdle = false;
		NotificationIconsConfig _notificationIcons;
		/// <summary>
		/// Show and every Show* flag below start true, so a fresh instance has all of them on.
		/// </summary>
		bool _show = true;
		bool _showAudio = true;
		bool _showBattery = true;
		bool _showClock = true;
		bool _showItemsInTaskbar= true;
		bool _showLanguage = true;
		bool _showSessionTime = true;
		bool _showStartMenu = true;
        bool _showToggleDesktop = true;
        bool _showVirtualKeyboard = true;
		bool _showWifi = true;
        /// <summary>
        /// Null until assigned. The defaults in TaskbarSizeSettings apply only once an instance of
        /// it is created and stored here.
        /// </summary>
        TaskbarSizeSettings _sizes;
		ExecuteActionConfig[] _startMenuEntries;
		/// <summary>
		/// Starts at 3 and has no range check, so zero or negative values are kept as given.
		/// </summary>
		long _startMenuItemContainerSize =3;
		/// <summary>
		/// Like _startMenuEntries, this starts null. Empty arrays and duplicate entries are stored
		/// unchanged.
		/// </summary>
		ExecuteActionConfig[] _taskbarEntries;
		TaskbarWindowOverrideConfig[] _taskbarWindowOverrides;

        public TaskbarClockSettings ClockSettings { get => _clockSettings; set => _clockSettings = value; }
        public bool ForceWindowVisibilityWhenHidden { get => _forceVisibilityWhenHidden; set => _forceVisibilityWhenHidden = value; }
        public bool HideWhenUserIsIdle { get => _hideWhenUserIsIdle; set => _hideWhenUserIsIdle = value; }
        public NotificationIconsConfig NotificationIcons { get => _notificationIcons; set => _notificationIcons = value; }
        public bool Show { get => _show; set => _show = value; }
        public bool ShowAudio { get => _showAudio; set => _showAudio = value; }
        public bool ShowBattery { get => _showBattery; set => _showBattery = value; }
        public bool ShowClock { get => _showClock; set => _showClock = value; }
        public bool ShowItemsInTaskbar { get => _showItemsInTaskbar; set => _showItemsInTaskbar = value; }
        public bool ShowLanguage { get => _showLanguage; set => _showLanguage = value; }
        public bool ShowSessionTime { get => _showSessionTime; set => _showSessionTime = value; }
        public bool ShowStartMenu { get => _showStartMenu; set => _showStartMenu = value; }
        public bool ShowToggleDesktop { get => _showToggleDesktop; set => _showToggleDesktop = value; }
        public bool ShowVirtualKeyboard { get => _showVirtualKeyboard; set => _showVirtualKeyboard = value; }
        public bool ShowWifi { get => _showWifi; set => _showWifi = value; }
        public TaskbarSizeSettings Sizes { get => _sizes; set => _sizes = value; }
        public ExecuteActionConfig[] StartMenuEntries { get => _startMenuEntries; set => _startMenuEntries = value; }
        public long StartMenuItemContainerSize { get => _startMenuItemContainerSize; set => _startMenuItemContainerSize = value; }
        public ExecuteActionConfig[] TaskbarEntries { get => _taskbarEntries; set => _taskbarEntries = value; }
        public TaskbarWindowOverrideConfig[] TaskbarWindowOverrides { get => _taskbarWindowOverrides; set => _taskbarWindowOverrides = value; }
    }
	public class TaskbarSizeSettings
	{
		/// <summary>
		/// These are plain doubles with no bounds check. A new instance reports 52, 100, 36 and 24
		/// until set.
		/// </summary>
		double _itemSize = 52;
		double _minWindowItemWidth = 100;
		double _notificationIconSize= 36;
		double _windowItemIconSize = 24;

		public double ItemSize { get => _itemSize; set => _itemSize = value; }
		public double MinWindowItemWidth { get => _minWindowItemWidth; set => _minWindowItemWidth = value; }
		public double NotificationIconSize { get => _notificationIconSize; set => _notificationIconSize = value; }
		public double WindowItemIconSize { get => _windowItemIconSize; set => _windowItemIconSize = value; }
	}

	public class TaskbarWindowOverrideConfig
	{
		/// <summary>
		/// All colour values are unparsed strings, null when unset. No format is checked here.
		/// </summary>
		string _activeBgColor;
		string _activeBorderColor;
		string _activeFgColor;
		WindowFilter _filter;
		/// <summary>
		/// Nullable, so an unset value (null) stays distinct from an explicit false.
		/// </summary>
		bool? _freeze;
		string _hoverBgColor;
		string _hoverBorderColor;
		string _hoverFgColor;
		string _iconPath;
		string _normalBgColor;
		string _normalBorderColor;
		string _normalFgColor;
		string _title;

		public string ActiveBackgroundColor { get => _activeBgColor; set => _activeBgColor = value; }
		public string ActiveBorderColor { get => _activeBorderColor; set => _activeBorderColor = value; }
		public string ActiveForegroundColor { get => _activeFgColor; set => _activeFgColor = value; }
		public WindowFilter Filter { get => _filter; set => _filter = value; }
		public bool? Freeze { get => _freeze; set => _freeze = value; }
		public string HoverBackgroundColor { get => _hoverBgColor; set => _hoverBgColor = value; }
		public string HoverBorderColor { get => _hoverBorderColor; set => _hoverBorderColor = value; }
		public string HoverForegroundColor { get => _hoverFgColor; set => _hoverFgColor = value; }
		public string IconPath { get => _iconPath; set => _iconPath = value; }
		public string NormalBackgroundColor { get => _normalBgColor; set => _normalBgColor = value; }
		public string NormalBorderColor { get => _normalBorderColor; set => _normalBorderColor = value; }
		public string NormalForegroundColor { get => _normalFgColor; set => _normalFgColor = value; }
		public string Title { get => _title; set => _title = value; }
	}
}
