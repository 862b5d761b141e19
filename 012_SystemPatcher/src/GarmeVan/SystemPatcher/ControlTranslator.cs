/*
 * Localises control texts with the string table. Texts marked as "//key/" are looked up by key.
 * Blank texts pass through unchanged. Any other text is logged as missing and returned wrapped in
 * the marker form, so it stands out on screen.
 */
using System.Diagnostics;
using System.Windows.Forms;
using GarmeVan.Common.StringTable;

namespace GarmeVan.SystemPatcher
{
    public static class ControlTranslator
    {
        public static void Translate(Control control, StringTable stringTable)
        {
            BaseControlTranslator.Translate(control, text => Translate(text, stringTable));
        }

        public static string Translate(string text, StringTable stringTable)
        {
            // Only a leading "//" marks a key. The key runs from index 2 and drops the last
            // character, so "//Title/" looks up "Title". A missing key returns "!!Title!!".
            if (text.IndexOf("//") == 0)
            {
                var translationKey = text.Substring(2, text.Length - 3);
                string result = null;
                if (!stringTable.TryGetString(translationKey, out result))
                {
                    Trace.WriteLine("Translation key missing: " + translationKey);
                    return "!!" + translationKey + "!!";
                }
                return result;
            }
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
            Trace.WriteLine("Translation key missing: " + text);
            return "//" + text + "/";
        }
    }
}
