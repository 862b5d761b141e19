/*
 * Holds logging settings: a numeric level, age-based cleanup of old logs, and flags for navigation
 * and URL logging.
 */
namespace GarmeVan.Configuration;

public class LoggingConfig
{
	public bool DeleteOldLogs { get; set; }

	public long Level { get; set; }

	public bool LogMainFrameNavigations { get; set; }

	public bool LogSubFrameNavigations { get; set; }

	public long MaxAgeInDays { get; set; }

	public bool PreventUrlLogging { get; set; }

	public bool PreventUrlParameterLogging { get; set; }
}
