/*
 * Display service under the garmeVan.displays RPC name: display lookup by point or by bounds,
 * whole-desktop and per-screen rectangles, power switching with matching on and off events,
 * brightness, and conversion of Unit2D values to pixels.
 */
using JsonRPC;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Areas;


namespace GarmeVan.Modules.Contracts.Displays
{
    [RPC("garmeVan.displays")]
    public interface IDisplays
    {

        [RPC]
        IDisplay[] All { get; }

        [RPC(CacheType = CacheType.Stable)]
        IDisplay Primary { get; }

        [RPC]
        Rectangle WholeDesktopBounds { get; }

        [RPC]
        Rectangle[] ScreenBounds { get; }

        [RPC]
        int FindDisplayIndexNearPoint(int x, int y);

        [RPC]
        IDisplay FindDisplayNearNordeTrafBounds(Rectangle bounds);

        [RPC]
        IDisplay FindDisplayNearPoint(int x, int y);

        [RPC]
        void SwitchDisplaysOn();

        [RPC]
        void SwitchDisplaysOff();

        /// <summary>
        /// Unlike every other member here, ReportDisplaysOff carries no RPC attribute.
        /// </summary>
        void ReportDisplaysOff();

        [RPC]
        event DisplaysOnEventHandler DisplaysOn;

        [RPC]
        event DisplaysOffEventHandler DisplaysOff;

        [RPC]
        event ScreenBoundsChangedEventHandler ScreenBoundsChanged;

        [RPC]
        float Brightness { get; set; }

        /// <summary>
        /// CanControlBrightness uses the Immutable cache type and Primary uses Stable, while every
        /// other RPC member takes the attribute's default.
        /// </summary>
        [RPC(CacheType = CacheType.Immutable)]
        bool CanControlBrightness { get; }

        [RPC]
        Unit2D Unit2DToPixels(Unit2D unit2D, bool relative = false);

    }
}
