/*
 * Replaces %{...} macros in text with registry values or with folder paths resolved through an
 * ImpersonatedUserAccess. Expand collects the distinct macro bodies, and GetReplacement picks a
 * resolver by a case-insensitive prefix, throwing ArgumentException for an unknown one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Vanara.PInvoke;
using static Vanara.PInvoke.UserEnv;

namespace GarmeVan.Common.Security
{
	public static class MacroResolver
	{
		/// <summary>Where the kiosk shortcut of a user goes: the user's desktop folder.</summary>
		public const string DefaultHostFilePathMacro = "%{sf:Desktop}";

		/// <summary>
		/// Each distinct body is resolved once and replaces every occurrence; for example,
		/// %{env:temp}\a;%{env:temp}\b gets one lookup. A body cannot contain } or ), and text with
		/// no macros comes back unchanged.
		/// </summary>
		public static string Expand(string text, ImpersonatedUserAccess user)
		{
			var matches = new List<string>();
			Regex regexText = new Regex(@"%\{([^})]*)}");
			foreach (Match m in regexText.Matches(text))
			{
				matches.Add(m.Groups[1].Value);
			}

			matches = matches.Distinct().ToList();
			foreach (var match in matches)
			{
				text = text.Replace("%{" + match + "}", GetReplacement(match, user));
			}
			return text;
		}

		private static string GetReplacement(string originalExpression, ImpersonatedUserAccess user)
		{
			if (originalExpression.ToLowerInvariant().StartsWith("sf:"))
			{
				string variable = originalExpression.Substring(3);
				return GetRegistry(variable, user);
			}
			// The body is passed whole, because GetSpecialFolder checks for the literal env:temp.
			if (originalExpression.ToLowerInvariant() == "env:temp")
			{
				return GetSpecialFolder(originalExpression, user);
			}
			if (originalExpression.ToLowerInvariant().StartsWith("env:"))
			{
				return GetSpecialFolder(originalExpression.Substring(4), user);
			}
			throw new ArgumentException("Unknown Prefix. Please only use sf:FolderName, env:FolderName or ev:HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProductId", nameof(originalExpression));
		}

		/// <summary>
		/// For env:temp, the user's %TEMP% is expanded with their token and rewritten in long form
		/// into the same 255-character buffer. Otherwise a trailing "Directory" is cut, turning
		/// DesktopDirectory into Desktop, and the rest must name an Environment.SpecialFolder
		/// member.
		/// </summary>
		public static string GetSpecialFolder(string variable, ImpersonatedUserAccess user)
		{
			System.Text.StringBuilder pwszPath = new	System.Text.StringBuilder(255);
			if (variable == "env:temp")
			{
				ExpandEnvironmentStringsForUser(user.UserToken, "%TEMP%", pwszPath, (uint)pwszPath.Capacity);
				Kernel32.GetLongPathName(pwszPath.ToString(), pwszPath, (uint)pwszPath.Capacity);
				return pwszPath.ToString();
			}

			// remove trailing "Directory"
			if (variable.ToLowerInvariant().EndsWith("directory"))
			{
				variable = variable.Substring(0, variable.Length - 9);
			}

			if (!Enum.TryParse(variable, out Environment.SpecialFolder specialFolder))
			{
				throw new ArgumentException("Could not find special folder " + variable, nameof(variable));
			}

			Shell32.SHGetFolderPath(HWND.NULL, specialFolder, user.UserToken, Shell32.SHGFP.SHGFP_TYPE_CURRENT, pwszPath);
			return pwszPath.ToString();
		}

		/// <summary>
		/// Maps the ev- aliases to hive names, then uses everything but the last part as the key
		/// and the last part as the value name. For example, ev-local-machine\SOFTWARE\App\Path
		/// reads Path from HKEY_LOCAL_MACHINE\SOFTWARE\App. The user argument is not used.
		/// </summary>
		private static string GetRegistry(string text, ImpersonatedUserAccess user)
		{
			// hence HKLM might not exist in user hives, we need to replace it manually
			// and get values from local machine
			string[] parts = text.Split('\\');
			switch (parts[0])
			{
				case "ev-current-user":
					parts[0] = "HKEY_CURRENT_USER";
					break;
				case "ev-local-machine":
					parts[0] = "HKEY_LOCAL_MACHINE";
					break;
				case "ev-classes":
					parts[0] = "HKEY_CLASSES_ROOT";
					break;
				case "ev-users":
					parts[0] = "HKEY_USERS";
					break;
			}

			var key = string.Join("\\", parts.Take(parts.Length - 1).ToArray());
			var value = parts.Last();
			return Microsoft.Win32.Registry.GetValue(key, value, null).ToString();
		}
	}
}
