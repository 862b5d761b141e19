using System.Globalization;

/// <summary>
/// The screen reader's hidden-string helper. Its table is not part of this source: it decodes nothing and
/// returns a stand-in token made from the id (the id as invariant text), one token per id.
/// </summary>
internal static class SpeechStringTable
{
    public static string GetString(int id) => id.ToString(CultureInfo.InvariantCulture);
}
