/*
 * Download actions; the default value 0 is DownloadOnly, and OpenWithWindowsStandardApplication is
 * 3.
 */
namespace GarmeVan.Configuration
{
    public enum DownloadActionType
    {
        DownloadOnly,
        OpenInGarmeVan,
        OpenWithCustomApplication,
        OpenWithWindowsStandardApplication
    }
}
