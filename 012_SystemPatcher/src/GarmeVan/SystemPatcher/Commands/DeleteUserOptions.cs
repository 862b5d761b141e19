using System.Collections.Generic;
using CommandLine;
using CommandLine.Text;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents the command line options for the deleteuser verb.
	/// </summary>
	[Verb("deleteuser", HelpText = "Deletes the user created by GarmeVan Online (default: GarmeVan).\nUse GarmeVan.SystemPatcher help deleteuser for more information.")]
	public sealed class DeleteUserOptions : UserCredentialsOptions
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
					"Deletes the standard GarmeVan user.",
					new DeleteUserOptions()
				);
			}
		}
	}
}
