using System.Globalization;
using System.Resources;

namespace GarmeVan.Configuration
{
    // Strongly typed access to GarmeVanResources.resx.
    internal class GarmeVanResources
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            get { return resourceManager ??= new ResourceManager("GarmeVan.Configuration.GarmeVanResources", typeof(GarmeVanResources).Assembly); }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string garmevan
        {
            get { return ResourceManager.GetString("garmevan", Culture); }
        }
    }
}
