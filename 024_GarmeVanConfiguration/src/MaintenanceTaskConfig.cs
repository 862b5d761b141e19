namespace GarmeVan.Configuration;

/// <summary>
/// Describes one scheduled maintenance action by day, hour and minute, with optional brightness and
/// volume values.
/// </summary>
public class MaintenanceTaskConfig
{
	public MaintenanceTaskActionType Action { get; set; }

	public double? Brightness { get; set; }

	public MaintenanceTaskDay Day { get; set; }

	public long Hour { get; set; }

	public long Minute { get; set; }

	public double? Volume { get; set; }
}
