/*
 * RPC contract for one display. It offers mostly constant facts such as name, index, area, primary
 * flag, DPI and scale factors, plus live bounds and a settable brightness.
 */
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;

namespace GarmeVan.Modules.Contracts.Displays
{
  [RPC(LifeTimeName = "garmeVan.displays.display")]
  public interface IDisplay : IRPCLifeTimeAwareInstance
  {
    #region Public Properties

    [RPC(CacheType = CacheType.Constant)]
    string Name { get; }

    /// <summary>
    /// Brightness has a setter on every display, so check CanControlBrightness before relying on a
    /// change.
    /// </summary>
    [RPC]
    float Brightness { get; set; }

    [RPC(CacheType = CacheType.Constant)]
    bool CanControlBrightness { get; }

    [RPC(CacheType = CacheType.Constant)]
    IArea Area { get; }

    [RPC(CacheType = CacheType.Constant)]
    bool IsPrimaryDisplay { get; }

    [RPC(CacheType = CacheType.Constant)]
    int Index { get; }
    /// <summary>
    /// Bounds and WorkAreaBounds are not marked Constant, unlike the DPI and scale values that
    /// follow.
    /// </summary>
    [RPC]
    Rectangle Bounds { get; }
    [RPC]
    Rectangle WorkAreaBounds { get; }
    [RPC(CacheType = CacheType.Constant)]
    int DpiX { get; }
    [RPC(CacheType = CacheType.Constant)]
    int DpiY { get; }
    [RPC(CacheType = CacheType.Constant)]
    float ScaleFactorX { get; }
    [RPC(CacheType = CacheType.Constant)]
    float ScaleFactorY { get; }




    #endregion Public Properties
  }
}
