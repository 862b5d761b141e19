namespace GarmeVan.Configuration;

/// <summary>
/// Holds a magnification factor, a window-mode flag and a window size.
/// </summary>
public class MagnifierConfig
{
	public double Factor { get; set; }

	public bool UseWindow { get; set; }

	public long WindowSize { get; set; }
}
