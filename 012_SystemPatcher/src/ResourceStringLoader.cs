using System.Globalization;

// Stand-in for the product's hidden-string helper: returns a token made from the id itself,
// decodes nothing and holds no table.
internal static class ResourceStringLoader
{
    internal static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
