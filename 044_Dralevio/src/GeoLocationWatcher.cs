/*
 * Wraps the Windows Geolocator to keep the latest reported latitude and longitude. Start creates
 * the locator and subscribes to its events, each position event replaces the cached k_GeoAddress,
 * and TryGetCurrentLocation hands that cache out. Stop unsubscribes and drops the locator, after
 * which TryGetCurrentLocation is rejected until the next Start.
 */
using Dralevio.Common;
using Dralevio.Framework.Diagnostic;
using GarmeVan.Remote.Client.GarmeVan;
using System.Runtime.Versioning;
using Windows.Devices.Geolocation;

[SupportedOSPlatform("windows10.0.10240.0")]
internal sealed class GeoLocationWatcher : IGeoCoordinateWatcher
{
    private static readonly ILogger Log = LoggerFactory.Default.Create(nameof(GeoLocationWatcher));
    private Geolocator _locator;
    private k_GeoAddress _geoPosition;

    public bool Start()
    {
        _locator = new Geolocator
        {
            DesiredAccuracy = PositionAccuracy.Default
        };

        _locator.StatusChanged += OnStatusChanged;

        _locator.PositionChanged += OnPositionChanged;
        return true;
    }

    private void OnPositionChanged(Geolocator sender, PositionChangedEventArgs args)
    {
        var position = args.Position.Coordinate.Point.Position;
        Log.Debug($"{nameof(Geolocator)}.{nameof(Geolocator.PositionChanged)}: ({position.Latitude}; {position.Longitude}; {position.Altitude})");

        // Altitude is logged but not stored; the whole reference is replaced, so a reader gets
        // either the old or the new address.
        _geoPosition = new k_GeoAddress { Latitude = position.Latitude, Longitude = position.Longitude };
    }

    private static void OnStatusChanged(Geolocator sender, StatusChangedEventArgs args)
    {
        Log.Debug($"{nameof(Geolocator)}.{nameof(Geolocator.StatusChanged)}: {args.Status}");
    }

    public void Stop()
    {
        if (_locator == null)
            return;

        _locator.PositionChanged -= OnPositionChanged;
        _locator.StatusChanged -= OnStatusChanged;

        // _geoPosition is kept, so after a new Start the previous position can be returned before
        // a fresh event arrives.
        _locator = null;
    }

    public bool TryGetCurrentLocation(out k_GeoAddress geoPosition)
    {
        Microsoft.Verify.Operation(_locator != null, "GeoCoordinateWatcher is not started.");

        geoPosition = _geoPosition;
        // False until the first PositionChanged event has arrived.
        return geoPosition != null;
    }
}
