using System.Globalization;

namespace GarmeVan.Configuration
{
    // Hidden-string helper: the texts are hidden from the reader and not in the repo. This returns a
    // stand-in token made from the id (invariant text); it decodes nothing.
    internal static class v
    {
        public static string bz(int id)
        {
            return id.ToString(CultureInfo.InvariantCulture);
        }
    }
}
