/*
 * Startup options are read from and written to JSON: auto logon and its credentials, emergency key
 * combinations, keyboard blocking and shell replacement. When ToJson is asked to encrypt, it
 * serialises a copy whose auto logon password has gone through StringCipher.Encrypt. When FromJson
 * is asked to decrypt, it reverses this on the deserialised object and then puts in the GarmeVan
 * user's credentials if they name the same user.
 */
using System;
using System.Linq;
using JsonRPC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Security;
using GarmeVan.Common.User;

namespace GarmeVan.Common.Contracts.Service
{
	public class StartupSettings
	{
		/// <summary>
		/// This key is used for the auto logon password in both directions, and Encrypt and Decrypt
		/// need the same key for a round trip.
		/// </summary>
		private const string StringCipherKey = "<string-cipher-key>";

		private bool mAutoLogon;
		private UserCredentials mAutoLogonCredentials;
		private KeyCombo[] mEmergencyKeyCombos = Array.Empty<KeyCombo>();
		private bool mFullKeyboardBlockOnStartup;
		private bool mShellReplacement;
		private bool mShellReplacementForSkUserOnly;

		public StartupSettings()
		{
		}

		/// <summary>
		/// Copies the key arrays and the credentials into new objects, so that Encrypt and Decrypt
		/// can replace the password on the copy without changing this instance.
		/// </summary>
		private StartupSettings(StartupSettings original)
		{
			FullKeyboardBlockOnStartup = original.FullKeyboardBlockOnStartup;
			ShellReplacementForSkUserOnly = original.ShellReplacementForSkUserOnly;
			ShellReplacement = original.ShellReplacement;
			AutoLogon = original.AutoLogon;

			// A null EmergencyKeyCombos in the source leaves the empty array that the field starts
			// with.
			if (original.EmergencyKeyCombos != null)
			{
				EmergencyKeyCombos = original.EmergencyKeyCombos
					.Select(comb =>
						new KeyCombo
						{
							Keys = comb.Keys.ToArray()
						})
					.ToArray();
			}

			if (original.AutoLogonCredentials != null)
			{
				AutoLogonCredentials = new UserCredentials(
					original.AutoLogonCredentials.UserName,
					original.AutoLogonCredentials.Password,
					original.AutoLogonCredentials.Domain);
			}
		}

		public static StartupSettings FromJson(string jsonData, bool mustDecrypt, UserCredentials garmeVanUserCredentials)
		{
			var jObject = JObject.Parse(jsonData);
			return FromJson(jObject, mustDecrypt, garmeVanUserCredentials);
		}

		public static StartupSettings FromJson(JObject jObject, bool mustDecrypt, UserCredentials garmeVanUserCredentials)
		{
			var result = jObject.ToObject<StartupSettings>(JsonSerializerHelper.DefaultSerializer);
			// Without decryption, the result is returned as parsed and EnsureAutologonCredentials
			// is not applied.
			return !mustDecrypt ? result : result.Decrypt(garmeVanUserCredentials);
		}

		public bool AutoLogon
		{
			get
			{
				return mAutoLogon;
			}
			set
			{
				mAutoLogon = value;
			}
		}

		public UserCredentials AutoLogonCredentials
		{
			get
			{
				return mAutoLogonCredentials;
			}
			set
			{
				mAutoLogonCredentials = value;
			}
		}

		public KeyCombo[] EmergencyKeyCombos
		{
			get
			{
				return mEmergencyKeyCombos;
			}
			set
			{
				mEmergencyKeyCombos = value;
			}
		}

		public bool FullKeyboardBlockOnStartup
		{
			get
			{
				return mFullKeyboardBlockOnStartup;
			}
			set
			{
				mFullKeyboardBlockOnStartup = value;
			}
		}

		public bool ShellReplacement
		{
			get
			{
				return mShellReplacement;
			}
			set
			{
				mShellReplacement = value;
			}
		}

		public bool ShellReplacementForSkUserOnly
		{
			get
			{
				return mShellReplacementForSkUserOnly;
			}
			set
			{
				mShellReplacementForSkUserOnly = value;
			}
		}

		public JObject ToJson(bool mustEncrypt)
		{
			// Only the serialised copy carries the encrypted password; this object itself is not
			// changed.
			var jsonObject = mustEncrypt ? Encrypt() : this;
			return JObject.FromObject(jsonObject, JsonSerializerHelper.DefaultSerializer);
		}

		/// <summary>
		/// Ensures that the settings contain the GarmeVan user password if it uses the same user.
		/// </summary>
		/// <param name="garmeVanUserCredentials">Credentials of the GarmeVan user</param>
		public void EnsureAutologonCredentials(UserCredentials garmeVanUserCredentials)
		{
			// Null AutoLogonCredentials, or credentials that IsSameUser does not match, leave the
			// settings unchanged.
			if (AutoLogonCredentials?.IsSameUser(garmeVanUserCredentials) == true)
			{
				AutoLogonCredentials = garmeVanUserCredentials;
			}
		}

		private StartupSettings Encrypt()
		{
			var result = new StartupSettings(this);
			if (result.AutoLogonCredentials != null)
			{
				result.AutoLogonCredentials = new UserCredentials(
					result.AutoLogonCredentials.UserName,
					StringCipher.Encrypt(result.AutoLogonCredentials.Password, StringCipherKey),
					result.AutoLogonCredentials.Domain);
			}
			return result;
		}

		private StartupSettings Decrypt(UserCredentials garmeVanUserCredentials)
		{
			var result = new StartupSettings(this);
			if (result.AutoLogonCredentials != null)
			{
				result.AutoLogonCredentials = new UserCredentials(
					result.AutoLogonCredentials.UserName,
					StringCipher.Decrypt(result.AutoLogonCredentials.Password, StringCipherKey),
					result.AutoLogonCredentials.Domain);
			}
			// Runs after decryption, so matching GarmeVan credentials replace the ones just
			// decrypted.
			result.EnsureAutologonCredentials(garmeVanUserCredentials);
			return result;
		}
	}
}
