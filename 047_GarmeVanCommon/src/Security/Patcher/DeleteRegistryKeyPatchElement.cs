/*
 * Deletes either a whole registry key tree (when Name is null) or a single value under Key, and on
 * revoke writes the captured data back. Apply snapshots the target into a DeleteRegistryKeyBackup
 * before deleting and returns it as JSON only when AllowRevoke is set. Revoke converts that JSON
 * back and restores the tree or the value through the base class's backup helpers. Both directions
 * run inside DoWithBaseKey, so the hive is resolved and disposed the same way each time.
 */
using Newtonsoft.Json.Linq;

namespace GarmeVan.Common.Security.Patcher
{
	public class DeleteRegistryKeyPatchElement : RegistryPatchElement
	{
		/// <summary>
		/// One field is filled per backup: Tree when a whole key is deleted, Value when a single
		/// named value is deleted; the other stays null.
		/// </summary>
		public class DeleteRegistryKeyBackup
		{
			public JObject Tree;
			public JObject Value;
		}

		public override JObject Apply()
		{
			base.Apply();
			DeleteRegistryKeyBackup deleteRegistryBackup = new DeleteRegistryKeyBackup();
			return base.DoWithBaseKey<JObject>(delegate(Microsoft.Win32.RegistryKey baseKey)
			{
				if (Name == null)
				{
					if (AllowRevoke)
					{
						using (Microsoft.Win32.RegistryKey subKey = baseKey.OpenSubKey(Key))
						{
							deleteRegistryBackup.Tree = RegistryPatchElement.BackupFromRegistryKeyTree(subKey);
						}
					}
					logger.Verbose(string.Format(StringTable.Get(-1790883700), Hive, Key), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
					// The tree snapshot is taken before this call because the key and all its
					// subkeys are gone afterwards.
					baseKey.DeleteSubKeyTree(Key);
				}
				else
				{
					using (Microsoft.Win32.RegistryKey writableKey = baseKey.OpenSubKey(Key, writable: true))
					{
						if (writableKey != null)
						{
							if (AllowRevoke)
							{
								using (Microsoft.Win32.RegistryKey key = baseKey.OpenSubKey(Key))
								{
									deleteRegistryBackup.Value = RegistryPatchElement.BackupFromRegistryValue(key, Name);
								}
							}
							logger.Verbose(string.Format(StringTable.Get(-1790883643), Hive, Key, Name), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
							// Deletion is skipped when the value is absent, since DeleteValue
							// would throw for a missing name.
							if (writableKey.GetValue(Name) != null)
							{
								writableKey.DeleteValue(Name);
							}
						}
					}
				}
				return AllowRevoke ? JObject.FromObject(deleteRegistryBackup) : null;
			});
		}

		public override void Revoke(JObject backupData)
		{
			base.Revoke(backupData);
			DeleteRegistryKeyBackup deleteRegistryBackup = backupData.ToObject<DeleteRegistryKeyBackup>();
			DoWithBaseKey(delegate(Microsoft.Win32.RegistryKey baseKey)
			{
				if (Name == null)
				{
					if (AllowRevoke)
					{
						logger.Verbose(string.Format(StringTable.Get(-1790883837), Hive, Key), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
						using (Microsoft.Win32.RegistryKey subKey = baseKey.CreateSubKey(Key))
						{
							RegistryPatchElement.BackupToRegistryKeyTree(deleteRegistryBackup.Tree, subKey);
						}
					}
				}
				else if (AllowRevoke)
				{
					logger.Verbose(string.Format(StringTable.Get(-1790883747), Hive, Key, Name), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
					using (Microsoft.Win32.RegistryKey key = baseKey.OpenSubKey(Key, writable: true))
					{
						RegistryPatchElement.BackupToRegistryTreeValue(key, Name, deleteRegistryBackup.Value);
					}
				}
			});
		}
	}
}
