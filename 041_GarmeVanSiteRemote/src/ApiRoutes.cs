using System.Globalization;

namespace GarmeVan.SiteRemote
{
    /// <summary>
    /// Routes of the remote client's local API, hidden by the original code.
    /// </summary>
    internal static class ApiRoutes
    {
        // Stand-in for the missing string hider: returns a token made from its own argument and decodes nothing.
        public static string cj(int id) => id.ToString(CultureInfo.InvariantCulture);
    }
}
