using System.Globalization;

// Stand-in for the product's hidden-string helper of GarmeVan.Shell: returns a token made from the id itself,
// decodes nothing and holds no table.
internal static class StringResolver
{
    internal static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
