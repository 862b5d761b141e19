/*
 * Matches one separator character, or the exact end of the absolute URI without consuming
 * anything.
 */
using System;

internal sealed class SeparatorMatcher : UriMatcher {
  public static readonly char[] SeparatorChars = new char[]
  {
    ':',
    '?',
    '/',
    '&',
    '='
  };

  public override int IsMatch(Uri uri, int index)
  {
    if (index >= uri.AbsoluteUri.Length)
      return index == uri.AbsoluteUri.Length ? index : -1;
    // A count of 1 limits IndexOfAny to the single character at index.
    return uri.AbsoluteUri.IndexOfAny (SeparatorMatcher.SeparatorChars, index, 1) == index ? index + 1 : -1;
  }
}
