/*
 * Pairs a window filter with an optional tooltip filter string for notification icons.
 */
using GarmeVan.Common.Module;
using Newtonsoft.Json;

namespace GarmeVan.Configuration
{
    public class NotificationIconFilter
    {
        private TextScanner? tooltipScanner;

        [JsonIgnore]
        public TextScanner? TooltipScanner
        {
            get
            {
                // Casting to object makes this a reference check; the scanner is built once and
                // kept, so later changes to TooltipFilter are not picked up, and a null or empty
                // filter yields null.
                if ((object?)tooltipScanner == null && !string.IsNullOrEmpty(TooltipFilter))
                {
                    tooltipScanner = new TextScanner(TooltipFilter, true);
                }
                return tooltipScanner;
            }
        }
        public string? TooltipFilter
        {
            get;
            set;
        }
        public WindowFilter WindowFilter
        {
            get;
            set;
        }
    }
}
