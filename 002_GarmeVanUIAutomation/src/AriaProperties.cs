/*
 * Turns a UI Automation element's AriaProperties string into a key/value dictionary. From reads
 * the element's current value and passes it to Parse, and a null element gives an empty
 * dictionary. Parse scans the string once: ';' ends a pair, '=' switches to the value and '\'
 * makes the next character literal.
 */
using System.Collections.Generic;
using System.Text;

namespace GarmeVan.UIAutomation;

public static class AriaProperties
{
    public static Dictionary<string, string> From(UIAutomationElement? element)
    {
        if (element is null)
        {
            return new Dictionary<string, string>();
        }

        return Parse(element.Properties.AriaProperties.CurrentValue);
    }

    public static Dictionary<string, string> Parse(string ariaProperties)
    {
        var result = new Dictionary<string, string>();

        if (string.IsNullOrEmpty(ariaProperties))
        {
            return result;
        }

        var currentKey = new StringBuilder();
        var currentValue = new StringBuilder();

        var isKey = true;
        var escapeNextChar = false;

        foreach (var character in ariaProperties)
        {
            if (escapeNextChar)
            {
                (isKey ? currentKey : currentValue).Append(character);
                escapeNextChar = false;
                continue;
            }

            if (character == '\\')
            {
                escapeNextChar = true;
                continue;
            }

            // Only the first unescaped '=' matters. Any later unescaped '=' inside a value is
            // dropped, not kept.
            if (character == '=')
            {
                isKey = false;
                continue;
            }

            if (character == ';')
            {
                // Indexer assignment, so a repeated key keeps its last value. A pair ended by ';'
                // is stored even when its key is empty.
                result[currentKey.ToString()] = currentValue.ToString();
                currentKey.Clear();
                currentValue.Clear();
                isKey = true;
                continue;
            }

            if (isKey)
            {
                currentKey.Append(character);
                continue;
            }

            currentValue.Append(character);
        }

        // A trailing pair with no ';' is kept only if its key is non-empty. For example,
        // "checked=true;label=a\;b" yields checked→true and label→a;b.
        if (currentKey.Length > 0)
        {
            result[currentKey.ToString()] = currentValue.ToString();
        }

        return result;
    }
}
