/*
 * Groups language settings: available and default languages, extra locale strings, keyboard layout
 * switching, and two logging flags.
 */
namespace GarmeVan.Configuration;

public class LanguageConfig
{
	/// <summary>
	/// Each entry pairs a locale name with its array of translations.
	/// </summary>
	public LocaleConfiguration[] AdditionalStrings { get; set; }

	public bool AutomaticallySwitchKeyboardLayoutToCurrentLanguage { get; set; }

	public string[] AvailableLanguages { get; set; }

	public string DefaultKeyboardLayoutLanguage { get; set; }

	public string DefaultLanguage { get; set; }

	public bool LogFallbackLanguageUsed { get; set; }

	public bool LogStringNotFound { get; set; }
}
