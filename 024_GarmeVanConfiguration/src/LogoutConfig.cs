/*
 * Lists what a logout should clean up and show: cache and data clearing flags, extra paths,
 * processes to close, and screen feedback options.
 */
namespace GarmeVan.Configuration;

public class LogoutConfig
{
	public string[] AdditionalCleanupPaths { get; set; }

	public bool CleanDownloadFolder { get; set; }

	public bool ClearAuthCache { get; set; }

	public bool ClearCache { get; set; }

	public bool ClearHostResolverCache { get; set; }

	public bool ClearPersonalCertificates { get; set; }

	public bool ClearPrinterQueue { get; set; }

	public bool ClearStorageData { get; set; }

	public string[] ProcessesToClose { get; set; }

	public bool ReloadContentMainWebViews { get; set; }

	public bool RestartNetworkUtilityProcess { get; set; }

	public bool ShowLoggingOutDialog { get; set; }

	public bool ShowLoggingOutScreenCover { get; set; }

	/// <summary>
	/// The flags for each storage kind sit in a separate nested object rather than directly here.
	/// </summary>
	public LogoutStoragesBaseConfig Storages { get; set; }

	/// <summary>
	/// Stored as a double, so a fractional number of seconds can be given.
	/// </summary>
	public double TimeForProcessesToCloseInSeconds { get; set; }
}
