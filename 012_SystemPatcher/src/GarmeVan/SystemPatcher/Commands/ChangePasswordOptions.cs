using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the changepassword verb.
	/// </summary>
	[Verb("changepassword", HelpText = "Changes the login password of the user created by GarmeVan Online (default: Dralevio1996) Requires at least the n parameter to specify a password.\nUsage: GarmeVan.SystemPatcher changepassword -n MyPW.\nUse GarmeVan.SystemPatcher help changepassword for more information.")]
	public sealed class ChangePasswordOptions : UserCredentialsOptions
	{
		/// <summary>
		/// Gets or sets the new password of the user.
		/// </summary>
		[Option('n', Required = true, HelpText = "The new password of the user.")]
		public string NewPassword { get; set; }

		/// <summary>
		/// Gets a collection of samples how to use the command in the form of Example objects.
		/// </summary>
		[Usage(ApplicationAlias = "GarmeVan.SystemPatcher")]
		public static IEnumerable<Example> Examples
		{
			get
			{
				// A command line with required parameters only
				yield return new Example(
					"Changes the password of the default GarmeVan user.",
					new ChangePasswordOptions { NewPassword = "MyNewPW"}
				);
				// A command line with fully customized parameters
				yield return new Example(
					"Changes the password of the user MySKuser with current password secretpw.",
					new ChangePasswordOptions { NewPassword = "MyNewPW", UserName = "MySKuser", Password = "secretpw" }
				);
			}
		}
	}
}
