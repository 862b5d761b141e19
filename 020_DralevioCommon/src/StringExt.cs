namespace Dralevio.Common
{
	using System;
	using System.Diagnostics;
	using System.Text;

	/// <summary>
	/// Extension methods on strings
	/// </summary>
	public static class StringExt
	{
		/// <summary>
		/// Truncates the input string until the specified maximum length has been reached.  Appends add-on specified to the string.
		/// </summary>
		/// <param name="str">Long string</param>
		/// <param name="maxLength">Maximum string length</param>
		/// <param name="addnumToTrancatedString">Addition to a string</param>
		/// <returns>Truncated string</returns>
		public static string TruncateLongString(this string str, int maxLength, string addnumToTrancatedString = null)
		{
			return TruncateLongString(str, maxLength, maxLength, addnumToTrancatedString);
		}

		/// <summary>
		/// Truncates the input string until the specified maximum length has been reached, when string is trimmed to the specified length,
		/// it is appended with an optional add-on
		/// </summary>
		/// <param name="str">Long string</param>
		/// <param name="maxLength">Maximum length to cut the string at</param>
		/// <param name="truncateToLength">Length to truncate the string till it is appended with an add-on</param>
		/// <param name="addnumToTrancatedString">Addition to a string</param>
		/// <returns>Truncated string</returns>
		public static string TruncateLongString(this string str, int maxLength, int truncateToLength, string addnumToTrancatedString = null)
		{
			if (maxLength < truncateToLength) throw new ArgumentOutOfRangeException("maxLength");
			if (str == null) return null;
			return str.Length <= maxLength
				? str
				: addnumToTrancatedString != null
					? str.Substring(0, truncateToLength) + addnumToTrancatedString
					: str.Substring(0, truncateToLength);
		}

		/// <summary>
		/// Removes one trailing separator, leaving a lone separator (a root) as it is
		/// </summary>
		public static string RemoveTrailingSeparator(this string s, char separatorChar)
		{
			return s.Length > 1 ? s.RemoveEnd(separatorChar) : s;
		}

		/// <summary>
		/// Removes trailing character specified from string
		/// </summary>
		/// <param name="s">String to remove the separator from</param>
		/// <param name="separatorChar">Separator to remove</param>
		/// <returns>String without the ending separator</returns>
		public static string RemoveEnd(this string s, char separatorChar)
		{
			return !s.EndsWith(separatorChar) ? s : s.Substring(0, s.Length - 1);
		}

		/// <summary>
		/// Removes leading character specified from string
		/// </summary>
		/// <param name="s">String to remove the separator from</param>
		/// <param name="separatorChar">Separator to remove</param>
		/// <returns>String without the leading separator</returns>
		public static string RemoveStart(this string s, char separatorChar)
		{
			return !s.StartsWith(separatorChar) ? s : s.Substring(1);
		}


		/// <summary>
		/// Ensures that string ends with the specified separator
		/// </summary>
		/// <param name="s">String to remove the separator from</param>
		/// <param name="separatorChar">Separator to ensure ending with</param>
		/// <returns>String ending with the specified separator</returns>
		public static string EnsureEnds(this string s, char separatorChar)
		{
			return !s.EndsWith(separatorChar) ? s + separatorChar : s;
		}

		/// <summary>
		/// Ensures that string starts with the specified character
		/// </summary>
		/// <param name="s">String to remove the separator from</param>
		/// <param name="separatorChar">Character to ensure starting with</param>
		/// <returns>String starting with the specified character</returns>
		public static string EnsureStarts(this string s, char separatorChar)
		{
			return !s.StartsWith(separatorChar) ? separatorChar + s : s;
		}


		/// <summary>
		/// Checks if string's end equals the specified character
		/// </summary>
		/// <param name="s">String to check the ending of</param>
		/// <param name="c">Character to check the ending for</param>
		/// <returns>True in case if string's end equals to the character specified</returns>
		public static bool EndsWith(this string s, char c)
		{
			return s.Length > 0 && s[s.Length - 1] == c;
		}

		/// <summary>
		/// Checks if string's end equals to one of the characters specified
		/// </summary>
		/// <param name="s">String to check the ending of</param>
		/// <param name="patterns">Characters to check the ending for</param>
		/// <returns>True in case if string's end equals to one of the characters specified</returns>
		public static bool EndsWithAny(this string s, params char[] patterns)
		{
			if (s == null) throw new ArgumentNullException("s");
			if (patterns == null || patterns.Length == 0) throw new ArgumentException("Patters are not defined", "patterns");
			if (s.Length == 0) return false;

			char lastChar = s[s.Length - 1];
			foreach (var pattern in patterns)
				if (lastChar == pattern)
					return true;

			return false;
		}

		/// <summary>
		/// Checks if string's start equals to one of the characters specified
		/// </summary>
		/// <param name="s">String to check the start of</param>
		/// <param name="patterns">Characters to check the start for</param>
		/// <returns>True in case if string's start equals to one of the characters specified</returns>
		public static bool StartsWithAny(this string s, params char[] patterns)
		{
			if (s == null) throw new ArgumentNullException("s");
			if (patterns == null || patterns.Length == 0) throw new ArgumentException("Patters are not defined", "patterns");
			if (s.Length == 0) return false;

			char firstChar = s[0];
			foreach (var pattern in patterns)
				if (firstChar == pattern)
					return true;

			return false;
		}



		/// <summary>
		/// Checks if string's start equals to the specified character
		/// </summary>
		/// <param name="s">String to check the start of</param>
		/// <param name="c">Character to check the start for</param>
		/// <returns>True in case if string's start equals to the character specified</returns>
		public static bool StartsWith(this string s, char c)
		{
			return s.Length > 0 && s[0] == c;
		}

		/// <summary>
		/// Performs case insensitive string comparison for string starting check
		/// </summary>
		/// <param name="s1">String to check the start of</param>
		/// <param name="s2">String to check the start for</param>
		/// <returns>True in case if the first string starts with the second one</returns>
		public static bool StartsWithCI(this string s1, string s2)
		{
			return s1.StartsWith(s2, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Performs case insensitive string comparison
		/// </summary>
		/// <param name="a">Left string to compare</param>
		/// <param name="b">Right string to compare</param>
		/// <returns>Comparison result</returns>
		public static bool EqualsCI(this string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Replaces all occurrences of a given string using the specified comparison type.
		/// </summary>
		/// <param name="str">String to replace in</param>
		/// <param name="oldValue">String to be replaced</param>
		/// <param name="newValue">Replacement string</param>
		/// <param name="comparisonType">Comparison type used for searching</param>
		/// <returns>String with all occurrences replaced</returns>
		[DebuggerStepThrough]
		public static string Replace(this string str, string oldValue, string newValue, StringComparison comparisonType)
		{

			// Check inputs.
			if (str == null)
			{
				// Same as original .NET C# string.Replace behavior.
				throw new ArgumentNullException(nameof(str));
			}
			if (str.Length == 0)
			{
				// Same as original .NET C# string.Replace behavior.
				return str;
			}
			if (oldValue == null)
			{
				// Same as original .NET C# string.Replace behavior.
				throw new ArgumentNullException(nameof(oldValue));
			}
			if (oldValue.Length == 0)
			{
				// Same as original .NET C# string.Replace behavior.
				throw new ArgumentException("String cannot be of zero length.");
			}


			StringBuilder resultStringBuilder = new StringBuilder(str.Length);


			bool isReplacementNullOrEmpty = string.IsNullOrEmpty(newValue);


			const int valueNotFound = -1;
			int foundAt;
			int startSearchFromIndex = 0;
			while ((foundAt = str.IndexOf(oldValue, startSearchFromIndex, comparisonType)) != valueNotFound)
			{

				int charsUntilReplacement = foundAt - startSearchFromIndex;
				bool isNothingToAppend = charsUntilReplacement == 0;
				if (!isNothingToAppend)
					resultStringBuilder.Append(str, startSearchFromIndex, charsUntilReplacement);


				if (!isReplacementNullOrEmpty)
					resultStringBuilder.Append(newValue);



				//Prepare start index for next search.
				startSearchFromIndex = foundAt + oldValue.Length;
				if (startSearchFromIndex == str.Length)
				{
					//It is end of the input string: no more space for next possible match.
					return resultStringBuilder.ToString();
				}
			}


			//Append the last part from the input string, if any.
			int charsUntilStringEnd = str.Length - startSearchFromIndex;
			resultStringBuilder.Append(str, startSearchFromIndex, charsUntilStringEnd);


			return resultStringBuilder.ToString();
		}

	}
}
