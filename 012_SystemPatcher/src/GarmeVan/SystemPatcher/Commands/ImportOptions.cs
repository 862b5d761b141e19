using CommandLine;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the import verb.
	/// </summary>
	[Verb("import", HelpText = "Imports the security settings for the use with the GarmeVan Online.\nUse GarmeVan.SystemPatcher help import for more information.", Hidden = true)]
	public sealed class ImportOptions : UserCredentialsOptions
	{
		/// <summary>
		/// Gets or sets the file path.
		/// </summary>
		[Option(Required = true, HelpText = "The file path to the system securities to import.")]
		public string Path { get; set; }
	}
}
