using Dralevio.Common;

namespace GarmeVan.Remote.Client.GarmeVan;

/// <summary>
/// Watches the machine's geographic position.
/// </summary>
public interface IGeoCoordinateWatcher
{
  bool Start();

  void Stop();

  bool TryGetCurrentLocation(out k_GeoAddress geoPosition);
}
