using System;

internal abstract class UriMatcher {
    // Matches from index in the URI; returns the position after the match, or -1.
    public abstract int IsMatch(Uri uri, int index);
}
