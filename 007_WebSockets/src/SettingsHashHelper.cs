/*
 * Hashes a string read from local settings with SHA-512 over its UTF-8 bytes. The result is 64
 * bytes, or an 88-character string in Base64. Both methods return null when the setting is absent.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using GarmeVan.Remote.Client;

internal static class SettingsHashHelper
{
	internal static byte[] ComputeSettingsHash(ILocalSettings settings)
	{
		string savedPassword	= settings.ReadString(ResourceStringDecoder.GetString(-1797221532), ResourceStringDecoder.GetString(-1797221573));

		// An absent value yields null rather than a hash, and callers pass that null on.
		if (savedPassword == null)
			return null;

		byte[] asBytes = Encoding.UTF8.GetBytes(savedPassword);

		using (var sha512 = SHA512.Create())
		{
			return sha512.ComputeHash(asBytes);
		}
	}

	internal static string ComputeSettingsHashBase64(ILocalSettings settings)
	{
		byte[] hash		= ComputeSettingsHash(settings);

		return hash == null ? null : Convert.ToBase64String(hash);
	}
}
