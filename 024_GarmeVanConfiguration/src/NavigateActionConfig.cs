/*
 * Settings for a navigate action: a URL, a NavigateActionTarget, and an optional dictionary of
 * new-browser settings whose values may be null and of any type.
 */
using System.Collections.Generic;
using GarmeVan.Common.Module;

namespace GarmeVan.Configuration
{
    public class NavigateActionConfig
    {
        public Dictionary<string, object?>? NewBrowserConfig
        {
            get;
            set;
        }
        public NavigateActionTarget Target
        {
            get;
            set;
        }
        public string? Url
        {
            get;
            set;
        }
    }
}
