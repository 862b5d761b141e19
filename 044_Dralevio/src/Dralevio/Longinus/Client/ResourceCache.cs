using System.Globalization;

namespace Dralevio.Longinus.Client
{
    /// <summary>Texts of the Windows components, hidden by the original code.</summary>
    internal static class ResourceCache
    {
        // Stand-in for the missing string hider: returns a token made from its own argument and decodes nothing.
        public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
    }
}
