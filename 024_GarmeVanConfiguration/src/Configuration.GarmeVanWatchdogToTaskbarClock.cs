/*
 * Holds configuration settings as plain objects. Each class keeps its values in private fields
 * behind get/set properties that do no checking, conversion or defaulting. Sections nest by
 * reference: SystemConfig holds a GarmeVanWatchdogConfig, which holds a
 * GarmeVanWatchdogMemoryWatcherConfig, and SpeechRecognizerConfig holds per-language arrays of
 * command/phrase pairs. None of the classes declares a constructor, so a new instance reads zero,
 * false or null everywhere until a caller or loader fills it in. Size is the only value type and
 * the only type with a constructor.
 */
namespace GarmeVan {
	namespace Configuration {
		/// <summary>
		/// The process-level values and the Shell-prefixed values are stored separately, so each
		/// side can have its own timings. Every value is stored exactly as given, so zero or
		/// negative second counts pass through unchanged.
		/// </summary>
		public class GarmeVanWatchdogConfig {
			/// <summary>
			/// Null on a fresh instance, so readers must check it before reaching the memory limits
			/// inside.
			/// </summary>
			private GarmeVanWatchdogMemoryWatcherConfig memoryWatcher;
			private long pingGracePeriodInSeconds;
			private long pingTimeOutInSeconds;
			private long restartDelayInSeconds;
			/// <summary>
			/// Reads false until set.
			/// </summary>
			private bool restartOnRuntimeScriptSubProcessCrash;
			private long shellPingGracePeriodInSeconds;
			private long shellPingTimeOutInSeconds;
			private long shellRestartDelayInSeconds;
			public GarmeVanWatchdogMemoryWatcherConfig MemoryWatcher { get { return memoryWatcher; } set { memoryWatcher = value; } }
			public long PingGracePeriodInSeconds { get { return pingGracePeriodInSeconds; } set { pingGracePeriodInSeconds = value; } }
			public long PingTimeOutInSeconds { get { return pingTimeOutInSeconds; } set { pingTimeOutInSeconds = value; } }
			public long RestartDelayInSeconds { get { return restartDelayInSeconds; } set { restartDelayInSeconds = value; } }
			public bool RestartOnRuntimeScriptSubProcessCrash { get { return restartOnRuntimeScriptSubProcessCrash; } set { restartOnRuntimeScriptSubProcessCrash = value; } }
			public long ShellPingGracePeriodInSeconds { get { return shellPingGracePeriodInSeconds; } set { shellPingGracePeriodInSeconds = value; } }
			public long ShellPingTimeOutInSeconds { get { return shellPingTimeOutInSeconds; } set { shellPingTimeOutInSeconds = value; } }
			public long ShellRestartDelayInSeconds { get { return shellRestartDelayInSeconds; } set { shellRestartDelayInSeconds = value; } }
		}
		/// <summary>
		/// The check interval is measured in minutes, while the watchdog timings above are in
		/// seconds, so any code that uses both must convert between them. The percentages are
		/// doubles such as 85.5, and nothing here limits them to the range 0 to 100.
		/// </summary>
		public class GarmeVanWatchdogMemoryWatcherConfig {
			private long checkIntervalInMinutes;
			private double maxAllowedMemoryUsageInPercent;
			private double maxAllowedPageFileUsageInPercent;
			private double maxAllowedGarmeVanMemoryUsageInPercent;
			public long CheckIntervalInMinutes { get { return checkIntervalInMinutes; } set { checkIntervalInMinutes = value; } }
			public double MaxAllowedMemoryUsageInPercent { get { return maxAllowedMemoryUsageInPercent; } set { maxAllowedMemoryUsageInPercent = value; } }
			public double MaxAllowedPageFileUsageInPercent { get { return maxAllowedPageFileUsageInPercent; } set { maxAllowedPageFileUsageInPercent = value; } }
			public double MaxAllowedGarmeVanMemoryUsageInPercent { get { return maxAllowedGarmeVanMemoryUsageInPercent; } set { maxAllowedGarmeVanMemoryUsageInPercent = value; } }
		}
		/// <summary>
		/// A value type: assigning a Size copies both fields, so changing the copy leaves the
		/// source unchanged. default(Size) has Width 0 and Height 0.
		/// </summary>
		public struct Size {
			public int Width;
			public int Height;
			/// <summary>
			/// Arguments map in the order width, height, so new Size(800, 600) yields Width 800 and
			/// Height 600.
			/// </summary>
			public Size(int width, int height) {
				this.Width = width;
				this.Height = height;
			}
		}
		/// <summary>
		/// Six independent flags with no rule linking them. Each one reads false on a new instance.
		/// </summary>
		public class SneakyConfig {
			private bool allowElementChainManipulation;
			private bool allowIFrameContentManipulation;
			private bool allowObjectCreateManipulation;
			private bool allowObjectSetPrototypeOfManipulation;
			private bool allowStackTraceManipulation;
			private bool allowToStringManipulation;
			public bool AllowElementChainManipulation { get { return allowElementChainManipulation; } set { allowElementChainManipulation = value; } }
			public bool AllowIFrameContentManipulation { get { return allowIFrameContentManipulation; } set { allowIFrameContentManipulation = value; } }
			public bool AllowObjectCreateManipulation { get { return allowObjectCreateManipulation; } set { allowObjectCreateManipulation = value; } }
			public bool AllowObjectSetPrototypeOfManipulation { get { return allowObjectSetPrototypeOfManipulation; } set { allowObjectSetPrototypeOfManipulation = value; } }
			public bool AllowStackTraceManipulation { get { return allowStackTraceManipulation; } set { allowStackTraceManipulation = value; } }
			public bool AllowToStringManipulation { get { return allowToStringManipulation; } set { allowToStringManipulation = value; } }
		}
		/// <summary>
		/// Command starts as the enum's zero value and Phrase starts as null.
		/// </summary>
		public class SpeechRecognizerCommandConfig {
			private SpeechRecognizerCommandsEnum command;
			private string phrase;
			public SpeechRecognizerCommandsEnum Command { get { return command; } set { command = value; } }
			public string Phrase { get { return phrase; } set { phrase = value; } }
		}
		/// <summary>
		/// Language and CommandPhrase are free strings with no format check. Commands is null until
		/// assigned, and nothing prevents the same command from appearing twice.
		/// </summary>
		public class SpeechRecognizerCommandsByLanguageConfig {
			private string commandPhrase;
			private SpeechRecognizerCommandConfig[] commands;
			private string language;
			public string CommandPhrase { get { return commandPhrase; } set { commandPhrase = value; } }
			public SpeechRecognizerCommandConfig[] Commands { get { return commands; } set { commands = value; } }
			public string Language { get { return language; } set { language = value; } }
		}
		/// <summary>
		/// On a new instance Enabled and EmitDetectedText are false, Engine and ListenMode hold
		/// their enums' zero values, and CommandsByLanguage is null.
		/// </summary>
		public class SpeechRecognizerConfig {
			private SpeechRecognizerCommandsByLanguageConfig[] commandsByLanguage;
			private bool emitDetectedText;
			private bool enabled;
			private SpeechRecognizerEngine engine;
			private SpeechRecognizerListenMode listenMode;
			public SpeechRecognizerCommandsByLanguageConfig[] CommandsByLanguage { get { return commandsByLanguage; } set { commandsByLanguage = value; } }
			public bool EmitDetectedText { get { return emitDetectedText; } set { emitDetectedText = value; } }
			public bool Enabled { get { return enabled; } set { enabled = value; } }
			public SpeechRecognizerEngine Engine { get { return engine; } set { engine = value; } }
			public SpeechRecognizerListenMode ListenMode { get { return listenMode; } set { listenMode = value; } }
		}
		/// <summary>
		/// Every string starts as null and AllowNewInstance starts as false. PathOrPackageName is a
		/// single string, so nothing here records which kind of value it holds.
		/// </summary>
		public class StartApplicationActionConfig {
			private bool allowNewInstance;
			private string commandLineArguments;
			private string name;
			private string pathOrPackageName;
			private string session;
			public bool AllowNewInstance { get { return allowNewInstance; } set { allowNewInstance = value; } }
			public string CommandLineArguments { get { return commandLineArguments; } set { commandLineArguments = value; } }
			public string Name { get { return name; } set { name = value; } }
			public string PathOrPackageName { get { return pathOrPackageName; } set { pathOrPackageName = value; } }
			public string Session { get { return session; } set { session = value; } }
		}
		/// <summary>
		/// Wraps a single array. A null array and an empty array are different states, and callers
		/// that iterate it must handle both.
		/// </summary>
		public class StartupApplicatonConfig {
			private ApplicationConfig[] applications;
			public ApplicationConfig[] Applications { get { return applications; } set { applications = value; } }
		}
		/// <summary>
		/// Keys, RawKeys and Text can all be set at the same time; nothing here requires exactly
		/// one of them.
		/// </summary>
		public class SynthesizeKeysActionConfig {
			private VirtualKey[] keys;
			private InternalRawKeySynthesizeData[] rawKeys;
			/// <summary>
			/// A nullable bool has three states, so null (not given) stays distinct from an
			/// explicit false. Readers need HasValue or GetValueOrDefault before treating it as a
			/// plain bool.
			/// </summary>
			private bool? releaseKeysImmediately;
			private string text;
			public VirtualKey[] Keys { get { return keys; } set { keys = value; } }
			public InternalRawKeySynthesizeData[] RawKeys { get { return rawKeys; } set { rawKeys = value; } }
			public bool? ReleaseKeysImmediately { get { return releaseKeysImmediately; } set { releaseKeysImmediately = value; } }
			public string Text { get { return text; } set { text = value; } }
		}
		/// <summary>
		/// Top-level aggregate of the sections. On a new instance, reading
		/// Watchdog.MemoryWatcher.CheckIntervalInMinutes throws NullReferenceException because
		/// Watchdog is still null, so every nested read needs a null guard.
		/// </summary>
		public class SystemConfig {
			private AudioConfig audio;
			private GlobalAndDefaultBrowserConfig browser;
			private ChromiumCommandLineConfig[] chromiumCommandLine;
			private LoggingConfig logging;
			private PowerSettingsConfig powerSettings;
			private ProxyConfig proxy;
			private MaintenanceTaskConfig[] scheduledMaintenanceTasks;
			/// <summary>
			/// Null until set. The string is stored without any path or content check.
			/// </summary>
			private string startupScript;
			private UsageRestrictionConfig usageRestrictions;
			/// <summary>
			/// Reads false until set, regardless of the other sections.
			/// </summary>
			private bool useGarmeVanShell;
			private GarmeVanWatchdogConfig watchdog;
			public AudioConfig Audio { get { return audio; } set { audio = value; } }
			public GlobalAndDefaultBrowserConfig Browser { get { return browser; } set { browser = value; } }
			public ChromiumCommandLineConfig[] ChromiumCommandLine { get { return chromiumCommandLine; } set { chromiumCommandLine = value; } }
			public LoggingConfig Logging { get { return logging; } set { logging = value; } }
			public PowerSettingsConfig PowerSettings { get { return powerSettings; } set { powerSettings = value; } }
			public ProxyConfig Proxy { get { return proxy; } set { proxy = value; } }
			public MaintenanceTaskConfig[] ScheduledMaintenanceTasks { get { return scheduledMaintenanceTasks; } set { scheduledMaintenanceTasks = value; } }
			public string StartupScript { get { return startupScript; } set { startupScript = value; } }
			public UsageRestrictionConfig UsageRestrictions { get { return usageRestrictions; } set { usageRestrictions = value; } }
			public bool UseGarmeVanShell { get { return useGarmeVanShell; } set { useGarmeVanShell = value; } }
			public GarmeVanWatchdogConfig Watchdog { get { return watchdog; } set { watchdog = value; } }
		}
		/// <summary>
		/// Seven display-mode fields and one hour-cycle field, each starting at its enum's zero
		/// member. The fields are independent, so a combination such as showing seconds while
		/// hiding minutes is not rejected here.
		/// </summary>
		public class TaskbarClockSettings {
			private ClockElementMode dayFormat;
			private ClockHourCycle hourCycle;
			private ClockElementMode hourFormat;
			private ClockElementMode minuteFormat;
			private ClockElementMode monthFormat;
			private ClockElementMode secondFormat;
			private ClockElementMode weekdayFormat;
			private ClockElementMode yearFormat;
			public ClockElementMode DayFormat { get { return dayFormat; } set { dayFormat = value; } }
			public ClockHourCycle HourCycle { get { return hourCycle; } set { hourCycle = value; } }
			public ClockElementMode HourFormat { get { return hourFormat; } set { hourFormat = value; } }
			public ClockElementMode MinuteFormat { get { return minuteFormat; } set { minuteFormat = value; } }
			public ClockElementMode MonthFormat { get { return monthFormat; } set { monthFormat = value; } }
			public ClockElementMode SecondFormat { get { return secondFormat; } set { secondFormat = value; } }
			public ClockElementMode WeekdayFormat { get { return weekdayFormat; } set { weekdayFormat = value; } }
			public ClockElementMode YearFormat { get { return yearFormat; } set { yearFormat = value; } }
		}
	}
}
