using System.Globalization;

// Hidden-string helper: returns a stand-in token made from the id (its invariant text); it decodes nothing.
internal static class StringResources {
    public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
