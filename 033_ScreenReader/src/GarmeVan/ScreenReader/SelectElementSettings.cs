/*
 * Holds public, mutable fields for one element selection: the target element, scroll and
 * focus-change flags, an optional array of responsible addons, and a cancellation token.
 */
using GarmeVan.ScreenReader.Addons;
using System.Threading;

namespace GarmeVan.ScreenReader
{
    public sealed class SelectElementSettings
    {
        public UIAutomation.UIAutomationElement Element;
        public bool ScrollIntoView;
        public bool IsFromFocusChange;
        public Addon[]? ResponsibleAddons;
        public CancellationToken CancellationToken;
    }
}
