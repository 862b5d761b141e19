/*
 * Tests whether a URI's host ends with a domain on a label boundary and, if so, returns the
 * position just past the host in the absolute URI. The start position is ignored.
 */
using System;

internal sealed class DomainMatcher : UriMatcher
{
    private string _domain = string.Empty;

    public DomainMatcher(string domain)
    {
        Domain = domain;
    }

    public DomainMatcher()
    {
    }

    public string Domain
    {
        get { return _domain; }
        private set { _domain = value; }
    }

    public override int IsMatch(Uri uri, int startIndex)
    {
        if (Domain.Length > uri.Host.Length)
            return -1;

        // A shorter domain must be preceded by a dot in the host unless it starts with one itself,
        // so "ample.com" fails against "example.com" while "example.com" passes against
        // "ads.example.com".
        if (Domain.Length > 0 && Domain.Length < uri.Host.Length && Domain[0] != '.' && uri.Host[uri.Host.Length - Domain.Length - 1] != '.')
            return -1;

        // The result is scheme length plus 3 (for "://") plus host length, e.g. "https" and host
        // "a.com" give 5+3+5 = 13.
        if (StringMatchExtensions.EqualsAt(Domain, uri.Host.Substring(uri.Host.Length - Domain.Length), 0))
            return uri.Scheme.Length + 3 + uri.Host.Length;
        return -1;
    }
}
