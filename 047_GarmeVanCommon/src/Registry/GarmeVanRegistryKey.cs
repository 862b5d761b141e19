using JsonRPC;
using Microsoft.Win32;
using GarmeVan.Common.Contracts;
using System;
using System.Linq;

namespace GarmeVan.Common.Registry
{
	/// <summary>
	/// The base class for all registry keys we are facing.
	/// Gives us a first glance at what we really should set up register-wise.
	/// </summary>
	public class GarmeVanRegistryKey : RPCLifeTimeAwareInstance, IRegistryKey
	{
		/// <summary>
		/// The value of the hive/root key ported to GarmeVan API standards. See [url=https://msdn.microsoft.com/en-us/library/windows/desktop/ms724836.aspx]here[/url] for the value domain.
		/// </summary>
		protected readonly RegistryHive Hive;

		/// <summary>
		/// A path to this key starting below the hive key itself.
		/// </summary>
		protected readonly string PathWithoutHive;

		/// <param name="path"></param>
		/// <exception cref="ArgumentException">Thrown when the input path does not start with a valid root/hive key</exception>
		public GarmeVanRegistryKey(string path)
		{
			Path = path;
			KeyName = path.Substring(path.LastIndexOf('\\') + 1);

			int index = path.IndexOf('\\');

			string rootHiveName = path.Substring(0, index < 0 ? path.Length : index).ToUpperInvariant();

			PathWithoutHive = index == -1 ? string.Empty : path.Remove(0, rootHiveName.Length + 1);

			Hive = rootHiveName switch
			{
				"HKLM" or "HKEY_LOCAL_MACHINE" => RegistryHive.LocalMachine,
				"HKCU" or "HKEY_CURRENT_USER" => RegistryHive.CurrentUser,
				"HKU" or "HKEY_USERS" => RegistryHive.Users,
				"HKCR" or "HKEY_CLASSES_ROOT" => RegistryHive.ClassesRoot,
				"HKEY_CURRENT_CONFIG" => RegistryHive.CurrentConfig,
				_ => throw new ArgumentException("Unknown Keymember: " + rootHiveName)
			};
		}

		/// <summary>
		/// The standard container for 64bit registry keys.
		/// </summary>
		protected static readonly RegistryView DefaultAppRegistryView = RegistryView.Registry64;

		/// <summary>
		/// The complete path of this registry key starting from the hive key.
		/// </summary>
		public string Path { get; }

		/// <summary>
		///	Name of the key without any path information
		/// </summary>
		public string KeyName { get; }

		/// <summary>
		///  deletes the subkey <paramref name="subKey"/> recursively
		/// </summary>
		/// <param name="subKey"></param>
		public void DeleteSubKeyTree(string subKey)
		{
			PerformWithKey(k => k?.DeleteSubKeyTree(subKey), true);
		}

		/// <summary>
		/// Returns the parent of this registry key as a GarmeVan IRegistryKey. Returns null if the parent is a hive key.
		/// </summary>
		/// <returns></returns>
		public IRegistryKey GetParent()
		{
			int separatorIndex = Path.LastIndexOf('\\');

			if (separatorIndex < 0)
			{
				return null;
			}

			string parentPath = Path.Substring(0, separatorIndex);

			return parentPath.IndexOf('\\') != -1 ? CreateInstanceFromPath(parentPath) : null;
		}

		public IRegistryKey[] GetSubKeys()
		{
			return PerformWithKey(k => k?.GetSubKeyNames().Select(name => CreateInstanceFromPath(Path + '\\' + name)).ToArray() ?? Array.Empty<IRegistryKey>(), false);
		}

		public IRegistryKey CreateSubKey(string subKeyName)
		{
			return PerformWithKey(k =>
			{
				using RegistryKey subkey = k?.CreateSubKey(subKeyName);

				return subkey == null ? null : CreateInstanceFromPath(Path + '\\' + subKeyName);
			}, true);
		}

		public IRegistryKey GetSubKey(string subKey)
		{
			return ReturnIfKeyExists(Path + '\\' + subKey);
		}

		public string[] GetSubKeyNames()
		{
			return PerformWithKey(k => k?.GetSubKeyNames() ?? Array.Empty<string>(), false);
		}

		/// <summary>
		/// Will delete this registry key and all of its children
		/// </summary>
		public void Delete()
		{
			IRegistryKey parent = GetParent();

			parent?.DeleteSubKeyTree(KeyName);
		}

		public object GetValue(string valueName, object defaultValue = null)
		{
			return PerformWithKey(k => k?.GetValue(valueName) ?? defaultValue, false);
		}

		public void SetValue(string valueName, object value)
		{
			PerformWithKey(k =>
			{
				if (k == null)
				{
					return;
				}

				if (value == null)
				{
					if (k.GetValue(valueName) != null)
					{
						k.DeleteValue(valueName);
					}
				}
				else
				{
					k.SetValue(valueName, value);
				}

				k.Flush();
			}, true);
		}

		public void DeleteValue(string valueName)
		{
			SetValue(valueName, null);
		}

		public bool Exists => PerformWithKey(k => k != null, false);

		public string[] GetValueNames()
		{
			return PerformWithKey(k => k?.GetValueNames() ?? Array.Empty<string>(), false);
		}

		public RegistryValueKind GetValueKind(string valueName)
		{
			return PerformWithKey(k => k?.GetValueKind(valueName) ?? RegistryValueKind.None, false);
		}

		public bool GetBoolValue(string valueName, bool defaultValue)
		{
			return 1 == (int)GetValue(valueName, defaultValue ? 1 : 0);
		}

		public void SetBoolValue(string valueName, bool value)
		{
			SetValue(valueName, value ? 1 : 0);
		}

		public long GetLongValue(string valueName, long defaultValue)
		{
			if (long.TryParse(GetStringValue(valueName, defaultValue.ToString()), out long result))
			{
				return result;
			}
			return defaultValue;
		}

		public void SetLongValue(string valueName, long value)
		{
			SetStringValue(valueName, value.ToString());
		}

		public string GetStringValue(string valueName, string defaultValue)
		{
			return (string)GetValue(valueName, defaultValue);
		}

		public void SetStringValue(string valueName, string value)
		{
			SetValue(valueName, value);
		}

		public byte[] GetByteArrayValue(string valueName, byte[] defaultValue)
		{
			return (byte[])GetValue(valueName, defaultValue);
		}

		public void SetByteArrayValue(string valueName, byte[] value)
		{
			SetValue(valueName, value);
		}

		public int GetIntValue(string valueName, int defaultValue)
		{
			return (int)GetValue(valueName, defaultValue);
		}

		public void SetIntValue(string valueName, int value)
		{
			SetValue(valueName, value);
		}

		/// <summary>
		/// Provides a safe way to perform operations on the registry key in question.
		/// Will open the key in the defined registry view.
		/// </summary>
		/// <param name="action"> The action to run</param>
		/// <param name="writable"> Whether this action will perform any calls to the RegistryKey instance that alter it</param>
		protected void PerformWithKey(Action<RegistryKey> action, bool writable)
		{
			PerformWithKey<object>(k =>
			{
				action(k);

				return null;
			}, writable);
		}

		protected virtual T PerformWithKey<T>(Func<RegistryKey, T> action, bool writable)
		{
			T result;
			using (RegistryKey key = RegistryKey.OpenBaseKey(Hive, DefaultAppRegistryView))
			{
				result = PerformWithKey(key, action, writable);
			}

			return result;
		}

		protected T PerformWithKey<T>(RegistryKey baseKey, Func<RegistryKey, T> action, bool writable)
		{
			if (PathWithoutHive.Length == 0)
			{
				return action(baseKey);
			}

			T result;

			using (RegistryKey key = baseKey.OpenSubKey(PathWithoutHive, writable))
			{
				result = action(key);
			}
			return result;
		}

		/// <param name="path"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		protected virtual IRegistryKey CreateInstanceFromPath(string path)
		{
			return new GarmeVanRegistryKey(path);
		}

		/// <param name="path"></param>
		/// <returns></returns>
		private IRegistryKey ReturnIfKeyExists(string path)
		{
			IRegistryKey key = CreateInstanceFromPath(path);

			return key.Exists ? key : null;
		}
	}
}
