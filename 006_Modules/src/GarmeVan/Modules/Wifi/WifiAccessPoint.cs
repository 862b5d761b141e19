/*
 * Exposes one WLAN connection as an RPC-visible access point whose properties read through to that
 * connection. Each getter checks IsDestroyed, then asks the owning Wifi to refresh, which can
 * remove and dispose this very instance. It then checks again, returning null, 0 or false for a
 * destroyed point.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.Wifi;
using GarmeVan.Wifi;
using System;

namespace GarmeVan.Modules.Wifi
{
  public class WifiAccessPoint : RPCLifeTimeAwareInstance, IWifiAccessPoint, IRPCLifeTimeAwareInstance, IRPCInstance, IDisposable, IEquatable<WifiAccessPoint>, IEquatable<WlanConnection>
  {
    private readonly WlanConnection connection;
    private readonly Wifi wifi;

    public WifiAccessPoint(Wifi wifi, WlanConnection connection)
    {
      this.wifi = wifi;
      this.connection = connection;
    }

    public bool Equals(WifiAccessPoint other)
    {
      // The same reference short-circuits to true; otherwise equality is delegated to the wrapped
      // connection.
      return ReferenceEquals(this, other) || this.Equals(other.connection);
    }

    public bool Equals(WlanConnection other)
    {
      return this.connection.Equals(other);
    }

    public string? SSID
    {
      get
      {
        if (this.IsDestroyed)
          return (string) null;
        // The refresh is throttled, so calls within a second of the last refresh reuse the current
        // state.
        this.wifi.RefreshAccessPoints();
        return this.IsDestroyed ? (string) null : this.connection.SSID;
      }
    }

    public float SignalStrength
    {
      get
      {
        if (this.IsDestroyed)
          return 0.0f;
        this.wifi.RefreshAccessPoints();
        return this.IsDestroyed ? 0.0f : (float) this.connection.SignalStrength;
      }
    }

    public bool IsConnected
    {
      get
      {
        if (this.IsDestroyed)
          return false;
        this.wifi.RefreshAccessPoints();
        return !this.IsDestroyed && this.connection.IsConnected;
      }
    }
  }
}
