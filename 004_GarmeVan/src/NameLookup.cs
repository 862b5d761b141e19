/// <summary>Hidden-string helper: its table is not in the sources. Decodes nothing: returns the id as invariant text (a stand-in token).</summary>
internal static class NameLookup
{
    public static string ik(int id) => id.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
