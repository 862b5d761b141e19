/*
 * Icon extraction settings with a preferred size of 64 and the default list of icon extensions.
 */
namespace GarmeVan.Modules.Contracts.FileSystem
{
	public class IconExtractionSettings
	{
		public int PreferedSize
		{
			get;
			set;
		} = 64;


		public string[] GarmeVanExtensions
		{
			get;
			set;
		} = HardcodedExtensions.IconExtensions;


		public bool UseThumbnailWhenAvailable
		{
			get;
			set;
		}
	}
}
