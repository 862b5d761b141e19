using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the CreateUserCommand.
	/// </summary>
	[Verb("createuser", HelpText = "Creates a new user for the use with the GarmeVan Online autostart mode (default: GarmeVan).\nUse GarmeVan.SystemPatcher help createuser for more information.")]
	public sealed class CreateUserOptions : UserCredentialsOptions
	{
		/// <summary>
		/// Gets or sets whether to display UI in case of an error.
		/// </summary>
		[Option("ui", Required = false, HelpText = "Displays an informational dialog in case of an error.")]
		public bool Ui { get; set; }

		/// <summary>
		/// Gets or sets whether the user was created by the installer for SK10 or higher.
		/// </summary>
		[Option("installer", Required = false, Hidden = true)]
		public bool FromInstaller { get; set; }

		/// <summary>
		/// Gets or sets whether the command was run by repair setup.
		/// </summary>
		[Option("repair", Required = false, Hidden = true)]
		public bool RepairUser { get; set; }

		/// <summary>
		/// Gets or sets the current UI language the user was created with.
		/// </summary>
		[Option("language", Required = false, Hidden = true)]
		public int Language { get; set; }

		/// <summary>
		/// Gets or sets whether default security settings should be applied after the user was created.
		/// </summary>
		[Option('a', Required = false, HelpText = "Applies default security settings after the user has been created.")]
		public bool ApplyDefaultSettings { get; set; }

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
					"Creates a GarmeVan user and does not apply default settings.",
					new CreateUserOptions()
				);
				// A command line we want to apply default settings
				yield return new Example(
					"Creates a GarmeVan with default settings applied for new users.",
					new CreateUserOptions { ApplyDefaultSettings = true }
				);
				// A command line with a custom username and password
				yield return new Example(
					"Creates a user named MySKuser and applies default settings for new users.",
					new CreateUserOptions { ApplyDefaultSettings = true, UserName = "MySKuser", Password = "secretpw" }
				);
				// A command line with a custom username and password, displaying UI in case of an error
				yield return new Example(
					"Creates a user named MySKuser, applies default settings for new users and displays error UI if something goes wrong.",
					new CreateUserOptions { ApplyDefaultSettings = true, UserName = "MySKuser", Password = "secretpw", Ui = true }
				);
				// A command line with an explicit username and password
				yield return new Example(
					"Creates a user named GarmeVan, applies default settings for new users, displays error UI if something goes wrong and specifies that the parent process is the installer.",
					new CreateUserOptions { ApplyDefaultSettings = true, UserName = "GarmeVan", Password = "Dralevio1996" }
				);
			}
		}
	}
}
