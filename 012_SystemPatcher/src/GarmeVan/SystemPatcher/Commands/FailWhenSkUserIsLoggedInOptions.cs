using CommandLine;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the FailWhenSkUserIsLoggedInCommand.
	/// </summary>
	[Verb("failwhenskuserisloggedin", Hidden = true)]
	public sealed class FailWhenSkUserIsLoggedInOptions
	{
		/// <summary>
		/// Gets or sets whether to display UI.
		/// </summary>
		[Option("ui", Required = false, HelpText = "Whether an dialog should be displayed in case of an error.")]
		public bool Ui { get; set; }
	}
}
