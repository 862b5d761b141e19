/*
 * Base for registry patch elements. It resolves Hive and the view flags to an open base key and
 * turns registry values and whole key trees into JSON and back, so deletions and changes can be
 * revoked. DoWithBaseKey opens the hive, runs the given action and disposes the key unless it came
 * from the impersonated user. Backup and restore mirror each other, so JSON from
 * BackupFromRegistryKeyTree is the input BackupToRegistryKeyTree expects.
 */
using GarmeVan.Common.Code.GarmeVan.Core;
using GarmeVan.Common.Contracts.Logger;
using System;
using System.IO;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Common.Security.Patcher
{
	public abstract class RegistryPatchElement : PatchElement
	{
		public RegistryPatchHive Hive;

		public string Key;

		public string Name;

		public bool UseX86Hive;

		public bool UseX64Hive;

		private string TransformRegistryPathToUseX86X64(string srcPath)
		{
			return srcPath;
		}

		/// <summary>
		/// A null Name and an empty Name give the same Id, and Patcher uses this Id to match the
		/// element to its saved backup.
		/// </summary>
		public override string Id => string.Format(StringTable.Get(-1790883455), base.Id, Hive, Key, Name ?? string.Empty);

		public override JObject Apply()
		{
			return null;
		}

		public override void Revoke(JObject backupData)
		{
		}

		/// <summary>
		/// Builds an object with two child objects: one holds each value of src by name, the other
		/// holds each subkey by name, built by recursion so the whole tree is captured.
		/// </summary>
		protected static JObject BackupFromRegistryKeyTree(RegistryKey src)
		{
			JObject jObject = new JObject();
			JObject values;
			JObject subKeys;
			jObject[StringTable.Get(-1790883526)] = (values = new JObject());
			jObject[StringTable.Get(-1790880425)] = (subKeys = new JObject());
			string[] valueNames = src.GetValueNames();
			foreach (string valueName in valueNames)
			{
				values.Add(valueName, BackupFromRegistryValue(src, valueName));
			}
			string[] subKeyNames = src.GetSubKeyNames();
			foreach (string subKeyName in subKeyNames)
			{
				using (RegistryKey subKey = src.OpenSubKey(subKeyName))
				{
					subKeys.Add(subKeyName, BackupFromRegistryKeyTree(subKey));
				}
			}
			return jObject;
		}

		protected static JObject BackupFromRegistryValue(RegistryKey src, string name)
		{
			JObject jObject = new JObject();
			RegistryValueKind valueKind = src.GetValueKind(name);
			// Expansion is turned off so an ExpandString keeps its unexpanded text and is restored
			// exactly as written.
			object value = src.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
			jObject[StringTable.Get(-1790883545)] = (JToken)valueKind.ToString();
			jObject[StringTable.Get(-1790875586)] = GetJTokenValue(valueKind, value);
			return jObject;
		}

		protected static void BackupToRegistryKeyTree(JObject src, RegistryKey dst)
		{
			JObject values = (JObject)src[StringTable.Get(-1790883526)];
			JObject subKeys = (JObject)src[StringTable.Get(-1790880425)];
			foreach (System.Collections.Generic.KeyValuePair<string, JToken> value in values)
			{
				BackupToRegistryTreeValue(dst, value.Key, (JObject)value.Value);
			}
			foreach (System.Collections.Generic.KeyValuePair<string, JToken> item in subKeys)
			{
				using (RegistryKey subKey = dst.CreateSubKey(item.Key))
				{
					BackupToRegistryKeyTree((JObject)item.Value, subKey);
				}
			}
		}

		protected static void BackupToRegistryTreeValue(RegistryKey dst, string name, JObject valueDescriptor)
		{
			// The kind is stored by enum name: a DWORD of 5 is saved as kind "DWord" with value 5,
			// parsed back here with Enum.Parse and converted to int by GetValue.
			RegistryValueKind kind = (RegistryValueKind)Enum.Parse(typeof(RegistryValueKind), valueDescriptor.Value<string>(StringTable.Get(-1790883545)));
			dst.SetValue(name, GetValue(kind, valueDescriptor[StringTable.Get(-1790875586)]), kind);
		}

		protected static object GetValue(RegistryValueKind kind, JToken value)
		{
			switch (kind)
			{
			case RegistryValueKind.String:
			case RegistryValueKind.ExpandString:
				return value.ToObject<string>();
			case RegistryValueKind.Binary:
				return value.ToObject<byte[]>();
			case RegistryValueKind.DWord:
				return value.ToObject<int>();
			case RegistryValueKind.QWord:
				return value.ToObject<long>();
			case RegistryValueKind.MultiString:
				return value.ToObject<string[]>();
			// Only these six kinds are supported; any other kind, such as None or Unknown, throws
			// InvalidDataException, and GetJTokenValue throws the same way during backup.
			default:
				throw new InvalidDataException(kind.ToString() + StringTable.Get(-1790883502));
			}
		}

		protected static JToken GetJTokenValue(RegistryValueKind kind, object value)
		{
			switch (kind)
			{
			case RegistryValueKind.String:
			case RegistryValueKind.ExpandString:
			case RegistryValueKind.Binary:
			case RegistryValueKind.DWord:
			case RegistryValueKind.QWord:
			case RegistryValueKind.MultiString:
				return JToken.FromObject(value);
			default:
				throw new InvalidDataException(kind.ToString() + StringTable.Get(-1790883502));
			}
		}

		private RegistryKey GetBaseKey()
		{
			if (Hive == RegistryPatchHive.CurrentUser && owner.impersonatedUserAccess != null)
			{
				return owner.impersonatedUserAccess.UserRegistry;
			}
			// Hive is cast by number, so RegistryPatchHive values must equal the matching
			// RegistryHive values; the view is Default when UseX86Hive and UseX64Hive are equal,
			// otherwise UseX64Hive picks Registry64 or Registry32.
			return RegistryKey.OpenBaseKey((RegistryHive)(int)Hive, (UseX86Hive == UseX64Hive) ? RegistryView.Default : (UseX64Hive ? RegistryView.Registry64 : RegistryView.Registry32));
		}

		private bool disposeBaseKey()
		{
			// The impersonated user's registry comes from owner and is not opened here, so it is
			// left open; keys opened with OpenBaseKey are disposed after the action.
			if (Hive == RegistryPatchHive.CurrentUser)
			{
				return owner.impersonatedUserAccess == null;
			}
			return true;
		}

		protected void DoWithBaseKey(Action<RegistryKey> action)
		{
			RegistryKey baseKey = GetBaseKey();
			if (disposeBaseKey())
			{
				using (baseKey)
				{
					action(baseKey);
					return;
				}
			}
			action(baseKey);
		}

		protected T DoWithBaseKey<T>(Func<RegistryKey, T> action)
		{
			RegistryKey baseKey = GetBaseKey();
			if (disposeBaseKey())
			{
				using (baseKey)
				{
					return action(baseKey);
				}
			}
			return action(baseKey);
		}
	}
}
