/*
 * Holds a string pattern and tests input against it, either as whole-string equality or as a
 * substring search, using invariant-culture comparison that can optionally ignore case.
 */
using GarmeVan.UIAutomation.Enums;
using System;

namespace GarmeVan.UIAutomation.Conditions
{
    public class StringValue
    {
        public string Value;
        public bool MatchSubstring;
        public bool IgnoreCase;

        public bool Check(string input)
        {
            if (!MatchSubstring)
                return Value.Equals(input, IgnoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture);
            else
                return input.IndexOf(Value, IgnoreCase ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture) >= 0;

        }

        public override string ToString()
        {
            // Flags come before the value, so a substring, case-sensitive pattern "abc" prints as
            // "True:False:abc".
            return string.Format("{0}:{1}:{2}", MatchSubstring, IgnoreCase, Value);
        }
    }
}
