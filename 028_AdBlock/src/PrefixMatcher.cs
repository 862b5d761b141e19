/*
 * Matches a fixed text at the very start of a URI's absolute string and returns its length as the
 * next position. Any start index above 0 fails, so it only works as the first matcher in a chain.
 */
using System;

internal sealed class PrefixMatcher : CaseAwareMatcher
{
    private string _request = string.Empty;

    public PrefixMatcher(string request, bool ignoreCase)
        : base(ignoreCase)
    {
        Request = request;
    }

    public string Request
    {
        get { return _request; }
        private set { _request = value; }
    }

    public override int IsMatch(Uri uri, int startIndex)
    {
        if (startIndex > 0)
            return -1;
        if (Request.Length > uri.AbsoluteUri.Length)
            return -1;

        var head = uri.AbsoluteUri.Substring(0, Request.Length);
        if (IgnoreCase)
        {
            if (StringMatchExtensions.EqualsAtICase(head, Request, 0))
                return Request.Length;
        }
        else if (StringMatchExtensions.EqualsAt(head, Request, 0))
        {
            return Request.Length;
        }
        return -1;
    }
}
