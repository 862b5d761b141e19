/*
 * Reports the machine's location as a sensor. While started, a GeoCoordinateWatcher raises status
 * and position events. Each handler builds a GeoPositionSensorData snapshot under a shared lock
 * and publishes it only when it differs by value from LastData. Unknown or disabled readings are
 * replaced by the last known valid coordinate when one is held. Readings appear only after
 * OnStart; after OnStop the handlers produce nothing because the watcher is null.
 */
using System;
using System.Device.Location;
using DryIoc;
using JsonRPC;
using Newtonsoft.Json;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.SiteRemote;

namespace GarmeVan.Modules.Devices
{
	[RPC("garmeVan.io.devices.device.geoPosition")]
	[Device("GeoPosition")]
	public partial class GeoPosition : SensorBase<GeoPositionSensorData>, IDisposable
	{
		public GeoPosition(DeviceRegistrationData deviceRegistrationData, IContainer container, ISiteRemote siteRemote)
			: base(deviceRegistrationData, container)
		{
			_blackboard = siteRemote.Blackboard;
		}

		protected override void OnStart()
		{
			lock (_lock)
			{
				FixUnknownGeoPosition();
				_watcher = new GeoCoordinateWatcher();
				_watcher.StatusChanged += WatcherOnStatusChanged;
				_watcher.PositionChanged += WatcherOnPositionChanged;
				// Passing true suppresses the location permission prompt.
				_watcher.Start(true);
			}
		}

		protected override void OnStop()
		{
			lock (_lock)
			{
				// Returns early when the device was never started or is already stopped, so
				// repeated calls do nothing.
				if (_watcher == null) return;
				// Handlers are detached before disposal; an event already in flight then finds
				// _watcher null in TryGetSensorData and yields no data.
				_watcher.StatusChanged -= WatcherOnStatusChanged;
				_watcher.PositionChanged -= WatcherOnPositionChanged;
				_watcher.Dispose();
				_watcher = null;
			}
		}

		/// <summary>
		/// Status events carry no coordinate, so the reading comes from the watcher's current
		/// Position.
		/// </summary>
		private void WatcherOnStatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
		{
			var data = TryGetSensorData();
			// Nothing is published while initializing or stopped, or when the snapshot equals
			// LastData by value, so a repeated identical reading fires only once.
			if (data == null || Equals(LastData, data)) return;
			FireDataGenerated(data);
		}

		private void WatcherOnPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
		{
			// The event's location is passed as the fallback, which takes precedence over the
			// watcher's Position.
			var data = TryGetSensorData(e.Position.Location);
			if (data == null || Equals(LastData, data)) return;
			FireDataGenerated(data);
		}

		/// <summary>
		/// Without a stored coordinate the input is returned as is, including null. Otherwise a
		/// null, unknown or service-disabled reading is replaced by a snapshot built from the
		/// stored coordinate, and that snapshot has ServiceDisabled false.
		/// </summary>
		private GeoPositionSensorData FixUnknownGeoPosition(GeoPositionSensorData sensorData)
		{
			if (_lastKnownValidGpsCoordinate == null)
				return sensorData;
			if (sensorData == null)
				return new GeoPositionSensorData(_lastKnownValidGpsCoordinate);
			return sensorData.LocationIsUnknown || sensorData.ServiceDisabled ? new GeoPositionSensorData(_lastKnownValidGpsCoordinate) : sensorData;
		}

		/// <summary>
		/// Returns null while stopped or initializing; otherwise returns a snapshot, passing
		/// unknown and disabled results through FixUnknownGeoPosition.
		/// </summary>
		private GeoPositionSensorData TryGetSensorData(GeoCoordinate fallbackCoordinate = null)
		{
			GeoPositionSensorData result;
			lock (_lock)
			{
				if (_watcher == null) return null;
				var status = _watcher.Status;
				if (status == GeoPositionStatus.Initializing) return null;
				// Starting from GeoCoordinate.Unknown leaves every value null and
				// LocationIsUnknown true until the fields are filled below.
				result = new GeoPositionSensorData(GeoCoordinate.Unknown);
				result.ServiceDisabled = status == GeoPositionStatus.Disabled;
				if (result.ServiceDisabled)
				{
					result.LocationIsUnknown = true;
					return FixUnknownGeoPosition(result);
				}

				var gpsCoordinate = fallbackCoordinate ?? _watcher.Position.Location;
				result.LocationIsUnknown = result.ServiceDisabled || gpsCoordinate.IsUnknown;
				if (result.LocationIsUnknown)
				{
					return FixUnknownGeoPosition(result);
				}

				// NaN fields become null, so a fix without altitude yields Altitude null, which
				// serialization then omits.
				result.Latitude = ToOptionalDouble(gpsCoordinate.Latitude);
				result.Longitude = ToOptionalDouble(gpsCoordinate.Longitude);
				result.Accuracy = ToOptionalDouble(gpsCoordinate.HorizontalAccuracy);
				result.AltitudeAccuracy = ToOptionalDouble(gpsCoordinate.VerticalAccuracy);
				result.Altitude = ToOptionalDouble(gpsCoordinate.Altitude);
				result.Speed = ToOptionalDouble(gpsCoordinate.Speed);
				result.Heading = ToOptionalDouble(gpsCoordinate.Course);
				// For a known reading neither flag is set, so this returns result unchanged.
				result = FixUnknownGeoPosition(result);
			}

			return result;
		}

		/// <summary>
		/// GeoCoordinate reports missing values as NaN; mapping them to null keeps NaN out of
		/// equality and JSON.
		/// </summary>
		internal static double? ToOptionalDouble(double val) => double.IsNaN(val) ? (double?) null : val;

		private readonly object _lock = new object();
		private GeoCoordinateWatcher _watcher;
		private readonly IBlackboard _blackboard;
		/// <summary>
		/// Substituted for unknown or disabled readings; while null, those readings pass through
		/// unchanged.
		/// </summary>
		private GeoCoordinate _lastKnownValidGpsCoordinate;

		private sealed class CoordinatePair
		{
			public float? Latitude { get; set; }
			public float? Longitude { get; set; }
		}

		private sealed class LocationHolder
		{
			public CoordinatePair LocationAddress { get; set; }
		}
	}

	/// <summary>
	/// Snapshot published by GeoPosition; value equality over all nine fields is what suppresses
	/// duplicate publications.
	/// </summary>
	public class GeoPositionSensorData : IEquatable<GeoPositionSensorData>
	{
		public GeoPositionSensorData(GeoCoordinate coordinate)
		{
			LocationIsUnknown = coordinate.IsUnknown;
			if (LocationIsUnknown) return;
			Latitude = ToNullableDouble(coordinate.Latitude);
			Longitude = ToNullableDouble(coordinate.Longitude);
			// When horizontal accuracy is NaN but latitude and longitude are both present,
			// Accuracy becomes 0. For example, lat 48.1, long 11.5 and accuracy NaN give Accuracy
			// 0, while a missing longitude leaves Accuracy null.
			Accuracy = ToNullableDouble(coordinate.HorizontalAccuracy) ?? (Latitude.HasValue && Longitude.HasValue ? 0d : (double?)null);
			AltitudeAccuracy = ToNullableDouble(coordinate.VerticalAccuracy);
			Altitude = ToNullableDouble(coordinate.Altitude);
			Speed = ToNullableDouble(coordinate.Speed);
			Heading = ToNullableDouble(coordinate.Course);
		}

		/// <summary>
		/// Ignore drops null values and false flags from the serialized JSON.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double? Latitude;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double? Longitude;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double? Accuracy;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double? Altitude;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double? AltitudeAccuracy;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double? Heading;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public double? Speed;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool LocationIsUnknown;

		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public bool ServiceDisabled;

		public bool Equals(GeoPositionSensorData other)
		{
			if (other is null) return false;
			if (ReferenceEquals(this, other)) return true;
			return Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude) && 
			       Accuracy.Equals(other.Accuracy) && Altitude.Equals(other.Altitude) && 
			       AltitudeAccuracy.Equals(other.AltitudeAccuracy) && Heading.Equals(other.Heading) && 
			       Speed.Equals(other.Speed) && LocationIsUnknown == other.LocationIsUnknown && ServiceDisabled == other.ServiceDisabled;
		}

		public override bool Equals(object obj)
		{
			if (obj is null) return false;
			if (ReferenceEquals(this, obj)) return true;
			// An exact type match is required, so a derived instance never equals a base one.
			if (obj.GetType() != GetType()) return false;
			return Equals((GeoPositionSensorData) obj);
		}

		public override int GetHashCode()
		{
			// unchecked lets the multiply-by-397 and xor chain wrap on overflow instead of
			// throwing; null fields hash as 0.
			unchecked
			{
				var hashCode = Latitude.GetHashCode();
				hashCode = (hashCode*397) ^ Longitude.GetHashCode();
				hashCode = (hashCode*397) ^ Accuracy.GetHashCode();
				hashCode = (hashCode*397) ^ Altitude.GetHashCode();
				hashCode = (hashCode*397) ^ AltitudeAccuracy.GetHashCode();
				hashCode = (hashCode*397) ^ Heading.GetHashCode();
				hashCode = (hashCode*397) ^ Speed.GetHashCode();
				hashCode = (hashCode*397) ^ LocationIsUnknown.GetHashCode();
				hashCode = (hashCode*397) ^ ServiceDisabled.GetHashCode();
				return hashCode;
			}
		}

		internal static double? ToNullableDouble(double val) => double.IsNaN(val) ? (double?) null : val;
	}
}
