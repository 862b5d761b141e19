using System.Globalization;

namespace GarmeVan.Startup
{
    // Stand-in for the product's hidden-string helper of GarmeVan.Startup: returns a token made from the id itself,
    // decodes nothing and holds no table.
    internal static class StringResourceLoader
    {
        internal static string LookupString(int id) => id.ToString(CultureInfo.InvariantCulture);
    }
}
