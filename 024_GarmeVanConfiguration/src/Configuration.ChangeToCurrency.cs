/*
 * Plain settings classes that hold configuration for playback devices, screen reader speed,
 * volume, child processes, child window filtering, Chromium command-line switches, client devices,
 * content filtering, content playback, cookies and currencies. Each class is a bag of public
 * get/set properties with no logic connecting them. Some constructors seed starting values, such
 * as empty arrays in place of null or flags set to true. The only behaviour is value equality on
 * child window filters, which compares their filter lists element by element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace GarmeVan.Configuration
{
	public class ChangePlaybackDeviceActionConfig
	{
		public string DeviceNameRegex { get; set; }
	}

	public class ChangeScreenReaderSpeedActionConfig
	{
		/// <summary>
		/// These three fields match those of ChangeVolumeActionConfig, so both actions carry a
		/// setting of the same shape.
		/// </summary>
		public double Value { get; set; }
		public bool ValueIsAbsolute { get; set; }
		public bool WrapAround { get; set; }
	}

	public class ChangeVolumeActionConfig
	{
		public double Value { get; set; }
		public bool ValueIsAbsolute { get; set; }
		public bool WrapAround { get; set; }
	}

	public class ChildProcessConfig
	{

		/// <summary>
		/// Both flags start true, so an instance whose properties are never assigned keeps true
		/// rather than the bool default of false.
		/// </summary>
		public ChildProcessConfig(){
			ProcessesKeepWatchdogAlive = true;
    		TerminateOnStop = true;
		}
		public bool ProcessesKeepWatchdogAlive { get; set; }
		public bool TerminateOnStop { get; set; }
	}

	public class ChildWindowFilter : IEquatable<ChildWindowFilter>
	{
		/// <summary>
		/// Starting with an empty array means a new instance's Filters is not null when Equals
		/// calls SequenceEqual on it.
		/// </summary>
		public ChildWindowFilter(){
			Filters = Array.Empty<WindowFilter>();
		}
		/// <summary>
		/// Filters are equal only when the match-all flag agrees and both Filters arrays have the
		/// same length with pairwise equal entries in the same order, so [a, b] and [b, a] differ.
		/// A null argument returns false.
		/// </summary>
		public bool Equals(ChildWindowFilter other)
		{
			if (other == null) return false;
			return MustMatchAllChildWindows == other.MustMatchAllChildWindows && Filters.SequenceEqual(other.Filters);
		}

		public WindowFilter[] Filters { get; set; }
		public bool MustMatchAllChildWindows { get; set; }
	}

	public class ChromiumCommandLineConfig
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}

	public class ClientSettings
	{

		/// <summary>
		/// Each new instance gets a fresh random GUID string as Version, so two newly built
		/// settings objects differ in Version unless one is assigned.
		/// </summary>
		public ClientSettings(){
			InputDevices = Array.Empty<DeviceRegistrationConfig>();
			PlugAndPlayDevices = Array.Empty<PlugAndPlayDeviceConfig>();
			Version = Guid.NewGuid().ToString();
		}
		public string DefaultPrinter { get; set; }
		public DeviceRegistrationConfig[] InputDevices { get; set; }
		public PlugAndPlayDeviceConfig[] PlugAndPlayDevices { get; set; }
		public string Version { get; set; }
	}

	public class ContentFilterConfig
	{
		public string[] Categories { get; set; }
		public ContentFilterPatternConfig[] CustomPatterns { get; set; }
		public bool Enabled { get; set; }
		public UrlFilter[] ExemptUrls { get; set; }
		public bool IgnoreSubFramesWhenParentIsAllowed { get; set; }
		public bool ShowBlockDialog { get; set; }
		public bool UseDomains { get; set; }
		public bool UseKeywords { get; set; }
	}

	public class ContentFilterPatternConfig
	{
		public ContentFilterPatternAccessType Access { get; set; }
		public ContentFilterPatternCriteriaConfig Criteria { get; set; }
		public string Pattern { get; set; }
	}

	public class ContentFilterPatternCriteriaConfig
	{
		public bool Body { get; set; }
		public bool Meta { get; set; }
		public bool Title { get; set; }
		public bool Url { get; set; }
	}

	public class ContentPlayerConfig
	{
		public bool AllowSandboxing { get; set; }
		public ContentSectionLogLevel LogLevel { get; set; }
		public ContentPlayerSectionGenerationMethod SectionGenerationMethod { get; set; }
		public ContentPlayerSectionConfig[] Sections { get; set; }
		public double ZoomFactor { get; set; }
	}

	public class ContentPlayerSectionConfig
	{
		public AreaConfig Area { get; set; }
		public string Condition { get; set; }
		public OffscreenTextureConfig OffscreenTexture { get; set; }
	}

	public class CookieConfig
	{
		public string Domain { get; set; }
		/// <summary>
		/// Nullable, so a cookie can have no expiration value at all, which is distinct from zero.
		/// </summary>
		public long? ExpirationDate { get; set; }
		public bool HostOnly { get; set; }
		public bool HttpOnly { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
		public string SameSite { get; set; }
		public bool Secure { get; set; }
		public string Url { get; set; }
		public string Value { get; set; }
	}

	public class CurrencyConfig
	{
		public double ConversionRatioToDefault { get; set; }
		public string Name { get; set; }
		public string Symbol { get; set; }
	}
}
