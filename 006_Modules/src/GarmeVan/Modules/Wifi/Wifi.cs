/*
 * Wraps a WlanManager and keeps a list of WifiAccessPoint objects in step with its available
 * connections. Each read goes through a refresh, which runs at most once per second unless forced.
 * If creating the manager or the first refresh throws, the manager stays null and later refreshes
 * do nothing.
 */
using GarmeVan.Modules.Contracts.Wifi;
using GarmeVan.Wifi;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarmeVan.Modules.Wifi
{
  public class Wifi : IWifi, IDisposable
  {
    private readonly object lockObject = new object();
    private readonly WlanManager? wlanManager;
    private readonly TimeSpan refreshInterval = TimeSpan.FromSeconds(1.0);
    private readonly List<WifiAccessPoint> accessPoints = new List<WifiAccessPoint>();
    private DateTime lastTime = DateTime.UtcNow;

    public Wifi()
    {
      try
      {
        wlanManager = new WlanManager();
        RefreshAccessPoints(true);
      }
      catch
      {
        wlanManager = (WlanManager) null;
      }
    }

    public IWifiAccessPoint[] AccessPoints
    {
      get
      {
        lock (lockObject)
        {
          // Monitor locks are reentrant, so the nested lock inside RefreshAccessPoints does not
          // block here.
          RefreshAccessPoints();
          return accessPoints.ToArray();
        }
      }
    }

    public IWifiAccessPoint[] ConnectedAccessPoints
    {
      get
      {
        lock (lockObject)
        {
          RefreshAccessPoints();
          return accessPoints.Where(a => a.IsConnected).ToArray();
        }
      }
    }

    internal void RefreshAccessPoints(bool force = false)
    {
      lock (lockObject)
      {
        if (wlanManager == null)
          return;
        DateTime utcNow = DateTime.UtcNow;
        // Example: a read 0.4 s after the last refresh returns the cached list, while a read at
        // 1.2 s refreshes and resets lastTime.
        if (!force && utcNow - lastTime < refreshInterval)
          return;
        lastTime = utcNow;
        wlanManager.Refresh();
        // The copy starts with every known point, and each point that is still reported is struck
        // off, so what remains are the points that vanished.
        List<WifiAccessPoint> list = accessPoints.ToList<WifiAccessPoint>();
        foreach (var connection in wlanManager.AvailableConnections)
        {
          // Matching uses WifiAccessPoint.Equals(WlanConnection), so existing instances are kept
          // rather than replaced.
          WifiAccessPoint wifiAccessPoint = accessPoints.FirstOrDefault(a => a.Equals(connection));
          if (wifiAccessPoint != null)
            list.Remove(wifiAccessPoint);
          else
            accessPoints.Add(new WifiAccessPoint(this, connection));
        }
        // Vanished points are removed from the list and disposed.
        foreach (WifiAccessPoint wifiAccessPoint in list)
        {
          accessPoints.Remove(wifiAccessPoint);
          wifiAccessPoint.Dispose();
        }
      }
    }

    public void Dispose()
    {
    }
  }
}
