/*
 * Settable record of a display's pixel depth, resolutions, refresh rate, primary flag and device
 * name.
 */
namespace GarmeVan.Remote.Client.Instrumentation;

public class MonitorInfo
{
  public int BitsPerPixel { get; set; }
  public int HorizontalResolution { get; set; }
  public int VerticalResolution { get; set; }
  public int RefreshRate { get; set; }
  public bool Primary { get; set; }
  public string DeviceName { get; set; } = null!;
}
