using System.Globalization;

// Stand-in for the product's hidden-string helper: returns a token made from the id itself,
// decodes nothing and holds no table.
internal static class au
{
    internal static string ly(int id) => id.ToString(CultureInfo.InvariantCulture);
}

namespace GarmeVan.Common.Security.Patcher
{
    // Stand-in for the patcher's hidden-string helper: returns a token made from the id itself,
    // decodes nothing and holds no table.
    internal static class StringTable
    {
        internal static string Get(int id) => id.ToString(CultureInfo.InvariantCulture);
    }
}

namespace GarmeVan.Common.JsonRpc
{
    // Stand-in for the hidden-string members GarmeVanShellProcess calls: each returns its own
    // member name as the token, decodes nothing and holds no table.
    internal static class MName
    {
        internal static string ss0kW5IgOYU() => nameof(ss0kW5IgOYU);
        internal static string ss0kpAIZ6iFBAyx() => nameof(ss0kpAIZ6iFBAyx);
        internal static string ss0kpSQftxdT() => nameof(ss0kpSQftxdT);
        internal static string ss0ki6nt59ET() => nameof(ss0ki6nt59ET);
        internal static string ss0kZHnsPOCs() => nameof(ss0kZHnsPOCs);
        internal static string ss0kMMjBCAtC() => nameof(ss0kMMjBCAtC);
    }
}
