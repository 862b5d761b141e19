using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the ApplySettingsCommand.
	/// </summary>
	[Verb("applydefaultsettings", HelpText = "Applies the default security settings to the user created by GarmeVan Online.\nUse GarmeVan.SystemPatcher help applydefaultsettings for more information.")]
	public sealed class ApplyDefaultSettingsOptions : UserCredentialsOptions
	{
		/// <summary>
		/// Gets a collection of samples how to use the command in the form of Example objects.
		/// </summary>
		[Usage(ApplicationAlias = "GarmeVan.SystemPatcher")]
		public static IEnumerable<Example> Examples
		{
			get
			{
				// A command line with no parameters
				yield return new Example(
					"Applys the settings to the GarmeVan user.",
					new ApplyDefaultSettingsOptions()
				);
				// A command line with a custom username and password
				yield return new Example(
					"Applys the settings to the specified user.",
					new ApplyDefaultSettingsOptions { UserName = "MySKuser", Password = "secretpw" }
				);
			}
		}
	}
}
