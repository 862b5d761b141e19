using CommandLine;

namespace GarmeVan.SystemPatcher.Commands
{
	/// <summary>
	/// Represents credentials that can be used to log on with.
	/// </summary>
	public class UserCredentialsOptions
	{
		/// <summary>
		/// Gets or sets the user the settings will be applied to.
		/// </summary>
		[Option('u', Required = false, HelpText = "The name of the user (default: GarmeVan). Also requires the p parameter.")]
		public string UserName { get; set; }

		/// <summary>
		/// Gets or sets the user domain.
		/// </summary>
		[Option('d', Required = false, HelpText = "The domain.", Hidden = true)]
		public string Domain { get; set; }

		/// <summary>
		/// Gets or sets the user's password.
		/// </summary>
		[Option('p', Required = false, HelpText = "The password of the user (default: Dralevio1996). Required when using the u parameter.")]
		public string Password { get; set; }
	}
}
