using System.Globalization;
using System.Resources;

namespace GarmeVan.Configuration.Properties
{
    // Strongly typed access to Resources.resx.
    internal class Resources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return resourceManager ??= new ResourceManager("GarmeVan.Configuration.Properties.Resources", typeof(Resources).Assembly); }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string WindowFilterFormatStringHandle
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringHandle", Culture); }
        }

        internal static string WindowFilterFormatStringApplicationStart
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringApplicationStart", Culture); }
        }

        internal static string WindowFilterFormatStringTitleStart
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringTitleStart", Culture); }
        }

        internal static string WindowFilterFormatStringClassStart
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringClassStart", Culture); }
        }

        internal static string WindowFilterFormatStringModuleStart
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringModuleStart", Culture); }
        }

        internal static string WindowFilterFormatStringTagStart
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringTagStart", Culture); }
        }

        internal static string WindowFilterFormatStringEnd
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringEnd", Culture); }
        }

        internal static string WindowFilterFormatStringControlId
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringControlId", Culture); }
        }

        internal static string WindowFilterFormatStringIgnoreGarmeVanWindows
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringIgnoreGarmeVanWindows", Culture); }
        }

        internal static string WindowFilterFormatStringChildWindows
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringChildWindows", Culture); }
        }

        internal static string WindowFilterFormatStringEmptyMatchEverything
        {
            get { return ResourceManager.GetString("WindowFilterFormatStringEmptyMatchEverything", Culture); }
        }

        internal static string WindowblockRuleFormatStringFull
        {
            get { return ResourceManager.GetString("WindowblockRuleFormatStringFull", Culture); }
        }

        internal static string WindowblockRuleFormatStringAllowRule
        {
            get { return ResourceManager.GetString("WindowblockRuleFormatStringAllowRule", Culture); }
        }
    }
}
