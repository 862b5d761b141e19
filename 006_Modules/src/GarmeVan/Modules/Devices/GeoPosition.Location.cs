using System.Device.Location;
using System.Linq;
using Newtonsoft.Json;

namespace GarmeVan.Modules.Devices
{
	public partial class GeoPosition
	{
		// The blackboard key of the SiteRemote location is not in the repository; this names the entry by its holder.
		private const string LocationKey = "LocationAddress";

		/// <summary>Takes the last location SiteRemote put on the blackboard as the fallback for unknown positions.</summary>
		private void FixUnknownGeoPosition()
		{
			var json = _blackboard.GetEntriesByPrefix(LocationKey).FirstOrDefault()?.Value as string;
			var location = json == null ? null : JsonConvert.DeserializeObject<LocationHolder>(json)?.LocationAddress;
			if (location?.Latitude != null && location.Longitude != null)
				_lastKnownValidGpsCoordinate = new GeoCoordinate(location.Latitude.Value, location.Longitude.Value);
		}
	}
}
