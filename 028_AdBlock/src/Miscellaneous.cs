/*
 * Provides a matcher that consumes exactly one character of the absolute URI, plus exact and
 * case-insensitive checks for whether a substring occurs at a given offset.
 */
using System;

internal sealed class LengthBoundedMatcher : UriMatcher {
    public override int IsMatch(Uri uri, int index) {
        // Consumes one character: with an AbsoluteUri of length 5, index 4 returns 5 and index 5
        // returns -1.
        var resultIndex = index + 1;
        if (resultIndex <= uri.AbsoluteUri.Length) {
            return resultIndex;
        }
        return -1;
    }
}

internal static class StringMatchExtensions {
    public static bool EqualsAt(this string str, string other, int index) {
        var strLen = str.Length;
        var otherLen = other.Length;
        // The length is checked before the loop so it never reads past str; index 3 with a
        // length-4 other fails on a length-6 str.
        if (index + otherLen > strLen) {
            return false;
        }
        var i = 0;
        while (i < otherLen) {
            if (str[index + i] != other[i]) {
                return false;
            }
            i += 1;
        }
        return true;
    }

    public static bool EqualsAtICase(this string str, string other, int index) {
        var strLen = str.Length;
        var otherLen = other.Length;
        if (index + otherLen > strLen) {
            return false;
        }
        var i = 0;
        while (i < otherLen) {
            // Compares invariant uppercase forms, so the current culture does not affect the
            // result.
            if (char.ToUpperInvariant(str[index + i]) !=
                char.ToUpperInvariant(other[i])) {
                return false;
            }
            i += 1;
        }
        return true;
    }
}
