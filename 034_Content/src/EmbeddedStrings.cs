using System.Globalization;

// Stand-in for the product's hidden-string helper: returns a token made from the id itself,
// decodes nothing and holds no table.
internal static class EmbeddedStrings
{
    internal static string Lookup(int id) => id.ToString(CultureInfo.InvariantCulture);
}
