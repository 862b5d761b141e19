/*
 * Holds configuration data classes for an embedded browser, for programs that are launched
 * indirectly and for input restrictions, plus an ordering helper for window rules. Most types are
 * plain property bags. GlobalAndDefaultBrowserConfig fills its collections and sub-objects in the
 * constructor. IndirectlyLaunchedProgramConfig builds TextScanner instances from its Name and
 * Module patterns only when they are first needed, then matches a process against them.
 * IWindowRuleEx orders window rules by priority, then by filter, then by the once-only flag.
 */
using System;
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
	public class FileManagerToolbarButton
	{
		public string Action { get; set; }

		public string Parameter { get; set; }
	}

	public class GlobalAndDefaultBrowserConfig : BrowserConfig
	{
		/// <summary>
		/// Arrays start empty and sub-configs start as new instances, so callers can enumerate or
		/// dereference them without null checks. Spell check and web search start enabled. Every
		/// other member keeps its type default: null for the nullable flags, false, 0 or null.
		/// </summary>
		public GlobalAndDefaultBrowserConfig()
		{
			BasicAuthenticationAutomation = Array.Empty<BasicAuthenticationAutomationConfig>();
			WebPageAutomation = Array.Empty<AutomationConfig>();
			Extensions = new BrowserExtensionsConfig();
			BrowserSso = new BrowserSsoConfig();
			UserAgent = new UserAgentConfig();
			PredefinedCookies = Array.Empty<CookieConfig>();
			Stealth = new BrowserStealthConfig();
			WebSearchEnabled = true;
			SpellCheck = new BrowserSpellCheckConfig
			{
				Enabled = true
			};
		}

		public bool? AllowAutoPlay { get; set; }

		public string[] AllowedCertificateErrorHosts { get; set; }

		public bool? AllowRunningInsecureContent { get; set; }

		public bool AllowSandboxing { get; set; }

		public bool? AllowZoomGesture { get; set; }

		public BrowserConfig BrowserConfigForNewWindows { get; set; }

		public BrowserConditionalFullscreenConfig ConditionalFullscreen { get; set; }

		public BrowserContextMenuConfig ContextMenu { get; set; }

		public double? DefaultZoomFactor { get; set; }

		public bool? IgnoreCertificateErrors { get; set; }

		public string OfflineStartPage { get; set; }

		public BrowserPdfViewerConfig PdfViewer { get; set; }

		public BrowserPermissionsConfig Permissions { get; set; }

		public BrowserPopupHandling? PopupHandling { get; set; }

		public bool? PrivateBrowsing { get; set; }

		public bool? StartMaximized { get; set; }

		public string StartPage { get; set; }

		public Unit2D StartPosition { get; set; }

		public Unit2D StartSize { get; set; }

		public BrowserUiConfig Ui { get; set; }

		public string UiEnhancementScript { get; set; }

		public bool? UseDefaultBrowserConfigForNewWindows { get; set; }

		public bool? UseDeviceDisplayScaleAsDefaultZoomFactor { get; set; }

		public bool? WebSecurity { get; set; }

		public AdBlockConfig AdBlock { get; set; }

		public bool AllowPdfViewer { get; set; }

		public BasicAuthenticationAutomationConfig[] BasicAuthenticationAutomation { get; set; }

		public BrowserSsoConfig BrowserSso { get; set; }

		public string CertificateErrorUrl { get; set; }

		public bool DisablePasskeys { get; set; }

		public BrowserEngineType Engine { get; set; }

		public BrowserExtensionsConfig Extensions { get; set; }

		public string GenericErrorUrl { get; set; }

		public BrowserKeyboardShortcutsConfig KeyboardShortcuts { get; set; }

		public long MaxWindowsOrTabs { get; set; }

		public CookieConfig[] PredefinedCookies { get; set; }

		public bool ShowPopupBlockDialog { get; set; }

		public BrowserSpellCheckConfig SpellCheck { get; set; }

		public BrowserStealthConfig Stealth { get; set; }

		public UserAgentConfig UserAgent { get; set; }

		public AutomationConfig[] WebPageAutomation { get; set; }

		public bool WebSearchEnabled { get; set; }

		public string WebSearchTemplate { get; set; }
	}

	public class HtmlApplicationParameters
	{
		public string StartPage { get; set; }

		public string WorkingDirectory { get; set; }
	}

	public static class IWindowRuleEx
	{
		/// <summary>
		/// A negative result means that sorts before other, so higher priority comes first. For
		/// example, priority 5 against priority 2 returns -1. Equal priorities fall through to the
		/// filter's own comparison.
		/// </summary>
		public static int CompareTo(IWindowRule that, IWindowRule other)
		{
			if (that.Priority < other.Priority)
			{
				return 1;
			}
			if (that.Priority > other.Priority)
			{
				return -1;
			}
			int filterComparison = that.Filter.CompareTo(other.Filter);
			if (filterComparison != 0)
			{
				return filterComparison;
			}
			// When priority and filter tie, a once-only rule sorts ahead of a reusable one. The
			// result is 0 only when both rules have the same flag value.
			if (that.UseOnlyOnce)
			{
				if (!other.UseOnlyOnce)
				{
					return -1;
				}
			}
			else if (other.UseOnlyOnce)
			{
				return 1;
			}
			return 0;
		}
	}

	public class IndirectlyLaunchedProgramConfig
	{
		private TextScanner _moduleTextScanner;
		private TextScanner _nameTextScanner;

		/// <summary>
		/// Excluded from JSON because it is derived from Module. Once built it is cached, so a
		/// later change to Module does not rebuild it. While Module is null or empty the scanner
		/// stays null, and each get checks again.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public TextScanner ModuleTextScanner
		{
			get
			{
				if (_moduleTextScanner == null && !string.IsNullOrEmpty(Module))
				{
					_moduleTextScanner = new TextScanner(Module);
				}
				return _moduleTextScanner;
			}
		}

		/// <summary>
		/// Same lazy caching as ModuleTextScanner, but driven by Name.
		/// </summary>
		[Newtonsoft.Json.JsonIgnore]
		public TextScanner NameTextScanner
		{
			get
			{
				if (_nameTextScanner == null && !string.IsNullOrEmpty(Name))
				{
					_nameTextScanner = new TextScanner(Name);
				}
				return _nameTextScanner;
			}
		}

		/// <summary>
		/// The name is tested first and returns true on a hit. Any exception thrown by the
		/// module-path match is caught and treated as no match. If both Name and Module are null or
		/// empty, both scanners stay null and the result is false.
		/// </summary>
		public bool IsMatching(string processName, string moduleFilePath)
		{
			if (NameTextScanner != null && NameTextScanner.IsMatch(processName))
			{
				return true;
			}
			try
			{
				if (ModuleTextScanner != null && ModuleTextScanner.IsMatch(moduleFilePath))
				{
					return true;
				}
			}
			catch
			{
			}
			return false;
		}

		public string Module { get; set; }

		public string Name { get; set; }
	}

	public class IndirectlyLaunchedProgramsConfig
	{
		/// <summary>
		/// Items starts empty rather than null, so callers can loop over it without a null check.
		/// </summary>
		public IndirectlyLaunchedProgramsConfig()
		{
			Items = Array.Empty<IndirectlyLaunchedProgramConfig>();
		}

		public IndirectlyLaunchedProgramConfig[] Items { get; set; }

		public bool SelfWillRelaunch { get; set; }
	}

	public class InputRestrictionKeyBlockingConfig
	{
		public bool Enabled { get; set; }

		public KeyboardDriverKeyBlockingCombination[] ForbiddenKeyboardDriverCombinations { get; set; }
	}

	public class InputRestrictionsConfig
	{
		public InputRestrictionKeyBlockingConfig KeyBlocking { get; set; }

		public bool RestrictToMainArea { get; set; }
	}
}
