/*
 * Declares a callback signature that receives the bounds provider for the current speech unit.
 */
using GarmeVan.ScreenReader.Highlight;

namespace GarmeVan.ScreenReader.Speech
{
    public delegate void SpeechUnitBoundsChangedEvent(IBoundsProvider boundsProvider);
}
