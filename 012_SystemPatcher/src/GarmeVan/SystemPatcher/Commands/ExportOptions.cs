using CommandLine;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the export verb.
	/// </summary>
	[Verb("export", HelpText = "Exports the security settings for the use with the GarmeVan Online.\nUse GarmeVan.SystemPatcher help export for more information.", Hidden = true)]
	public sealed class ExportOptions : UserCredentialsOptions
	{
		/// <summary>
		/// Gets or sets the file path.
		/// </summary>
		[Option(Required = true, HelpText = "The file path to the system securities to export to.")]
		public string Path { get; set; }
	}
}
