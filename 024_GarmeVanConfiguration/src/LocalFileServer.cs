/*
 * Holds a single optional maximum delay value for app downloads.
 */
namespace GarmeVan.Configuration;

public class LocalFileServer
{
	public double? AppDownloadMaxDelay { get; set; }
}
