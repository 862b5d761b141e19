/*
 * Adds a preference for a dark logo to the general icon extraction settings.
 */
namespace GarmeVan.Modules.Contracts.FileSystem
{
	public class ApplicationIconExtractionSettings : IconExtractionSettings
	{
		public bool PreferDarkLogo
		{
			get;
			set;
		}
	}
}
