using System.Globalization;

// Stand-in for this assembly's hidden-string helper: returns a token made from the id itself,
// decodes nothing and holds no table.
internal static class StringTable
{
    internal static string aud(int id) => id.ToString(CultureInfo.InvariantCulture);
    internal static string Get(int id) => aud(id);
    internal static string GetString(int id) => aud(id);
}
