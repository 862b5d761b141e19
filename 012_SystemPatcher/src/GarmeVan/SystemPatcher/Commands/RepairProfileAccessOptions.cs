using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the RepairProfileAccessCommand.
	/// Currently there are no parameters to pass to the command, since only the GarmeVan user
	/// will be handled.
	/// </summary>
	[Verb("repairprofileaccess", HelpText = "Repairs access to the GarmeVan user's direct profile files without loading the profile.", Hidden = true)]
	public sealed class RepairProfileAccessOptions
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
					"Repairs the access to the GarmeVan user's directly accessed profile files.",
					new RepairProfileAccessOptions()
				);
			}
		}
	}
}
