/*
 * Finds a fixed piece of text in a URI's absolute string at or after a start position and returns
 * the position just past it, so the next matcher in a chain can continue from there. With the end
 * flag set, only a match at the very end of the string counts.
 */
using System;

internal sealed class ContainsMatcher : CaseAwareMatcher
{
    private string _value = string.Empty;
    private readonly bool _atEnd;

    public ContainsMatcher(string value, bool ignoreCase, bool atEnd = false)
        : base(ignoreCase)
    {
        Value = value;
        _atEnd = atEnd;
    }

    public string Value
    {
        get { return _value; }
        private set { _value = value; }
    }

    public override int IsMatch(Uri uri, int startIndex)
    {
        if (startIndex > uri.AbsoluteUri.Length)
            return -1;
        if (startIndex + Value.Length > uri.AbsoluteUri.Length)
            return -1;

        // With the end flag set, the search starts at length minus value length, so only a suffix
        // can match; e.g. a 20-character URI and a 4-character value search from 16. The search
        // returns the end of the match, e.g. found at 10 with length 4 gives 14.
        var index = uri.AbsoluteUri.IndexOf(Value, _atEnd ? uri.AbsoluteUri.Length - Value.Length : startIndex,
            IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        if (index != -1)
            return index + Value.Length;
        return -1;
    }
}
