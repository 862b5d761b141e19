using System.Globalization;

// Hidden-string helper in place of EncryptedStrings.cs (left out of the build): the texts are hidden from
// the reader and not in the repo. This returns a stand-in token made from the id (invariant text); it decodes nothing.
internal static class EncryptedStrings
{
    internal static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
