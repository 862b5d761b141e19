using Windows.ApplicationModel;
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Uwp;

namespace GarmeVan.Modules.Contracts.FileSystem
{
    [RPC("garmeVan.io.fileSystem.applicationIcon")]
    public interface IApplicationIcon
    {

        /// <summary>
        /// Extracts an applications icon and converts it into a data URI
        /// </summary>
        /// <param name="config">Configuration of the application</param>
        /// <param name="settings">Icon extraction settings</param>
        /// <returns>The resulting data URI or NULL, if no icon was found</returns>
        [RPC]
        string GetDataUri(ApplicationConfig config, ApplicationIconExtractionSettings settings);

        /// <summary>
        /// Extracts an icon from an UWP package or file and converts it into a data URI
        /// </summary>
        /// <param name="uwpPackageOrFileName">
        /// The UWP package or file name or a glob pattern within an UWP package. The following placeholders are available:
        /// 
        /// * `$PackageFamilyName` = Package family name of the uwp app (e.g. `Microsoft.WindowsCalculator_8wekyb3d8bbwe`
        /// * `$UserSID` = SID of the currently logged in user
        /// * `$PresentationMode` = Current presentation mode ("tile" or "lightunplated")
        /// * `$EffectivePPI` = Current desired icon size in effective PPI (depending on windows scaling level)
        /// * `$Height` = Current desired icon size in pixels. If this is placeholder is used, only exact matches are included
        /// 
        /// Note that you should include one of `$EffectivePPI` or `$Height` to get the best
        /// matching icon for the current display configuration
        /// </param>
        /// 
        /// <param name="settings">Icon extraction settings</param>
        /// <returns>The resulting data URI or NULL, if no icon was found</returns>
        [RPC]
        string GetDataUriFromUwpPackageOrFile(string uwpPackageOrFileName, ApplicationIconExtractionSettings settings);

        /// <summary>
        /// Gets an APPX/UWP icon from resource and converts it into a data URI
        /// </summary>
        /// <param name="package">The application UWP package</param>
        /// <param name="userSid">User SID the application/package belongs to (required to get application resources)</param>
        /// <param name="settings">Icon extraction settings</param>
        /// <returns>The resulting data URI or NULL, if no icon was found</returns>
        string GetUWPDataUri(Package package, string userSid, ApplicationIconExtractionSettings settings);

        /// <summary>
        /// Gets the UWP logo for the specified package
        /// </summary>
        /// <param name="package">The package</param>
        /// <param name="userSid">The user's SID to be used when accessing resources</param>
        /// <param name="settings">Icon extraction settings</param>
        /// <returns>The logo</returns>
        Logo GetUWPLogo(Package package, string userSid, ApplicationIconExtractionSettings settings);

        /// <summary>
        /// Gets the UWP logo for the specified package. Throws an exception if not found, no fallback.
        /// </summary>
        /// <param name="package">The package</param>
        /// <param name="userSid">The user's SID to be used when accessing resources</param>
        /// <param name="settings">Icon extraction settings</param>
        /// <returns>The logo</returns>
        Logo GetUWPLogoWithoutFallback(Package package, string userSid, ApplicationIconExtractionSettings settings);
    }
}
