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
    if (index > uri.AbsoluteUri.Length)
      return -1;
    return uri.AbsoluteUri.IndexOfAny (SeparatorMatcher.SeparatorChars, index) + 1;
  }
}
