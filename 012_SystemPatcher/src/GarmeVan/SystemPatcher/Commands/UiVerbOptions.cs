using CommandLine;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the ui verb (the security settings dialog).
	/// </summary>
	[Verb("ui", true, HelpText = "Shows the security settings dialog (the default verb).")]
	public sealed class DisplayUiOptions
	{
	}

	/// <summary>
	/// Represents the command line options for the registeroem verb.
	/// </summary>
	[Verb("registeroem", HelpText = "Registers the OEM associations.", Hidden = true)]
	public sealed class RegisterOEMOptions
	{
	}

	/// <summary>
	/// Represents the command line options for the unregisteroem verb.
	/// </summary>
	[Verb("unregisteroem", HelpText = "Unregisters the OEM associations.", Hidden = true)]
	public sealed class UnregisterOEMOptions
	{
	}

	/// <summary>
	/// Represents the command line options for the removeservicesettings verb.
	/// </summary>
	[Verb("removeservicesettings", HelpText = "Removes the settings the GarmeVan service keeps (user info, service ACL...).", Hidden = true)]
	public sealed class RemoveServiceSettingsOptions
	{
	}
}
