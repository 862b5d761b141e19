using Newtonsoft.Json.Linq;

namespace GarmeVan.Common.Security.Patcher
{
	public class DeleteRegistryKeyPatchElement : RegistryPatchElement
	{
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
						using (Microsoft.Win32.RegistryKey key3 = baseKey.OpenSubKey(Key))
						{
							deleteRegistryBackup.Tree = RegistryPatchElement.BackupFromRegistryKeyTree(key3);
						}
					}
					logger.Verbose(string.Format(StringTable.Get(-1790883700), (object)Hive, (object)Key), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
					baseKey.DeleteSubKeyTree(Key);
				}
				else
				{
					using (Microsoft.Win32.RegistryKey key2 = baseKey.OpenSubKey(Key, writable: true))
					{
						if (key2 != null)
						{
							if (AllowRevoke)
							{
								using (Microsoft.Win32.RegistryKey key = baseKey.OpenSubKey(Key))
								{
									deleteRegistryBackup.Value = RegistryPatchElement.BackupFromRegistryValue(key, Name);
								}
							}
							logger.Verbose(string.Format(StringTable.Get(-1790883643), (object)Hive, (object)Key, (object)Name), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
							if (key2.GetValue(Name) != null)
							{
								key2.DeleteValue(Name);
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
			DeleteRegistryKeyBackup deleteRegistryBackup = ((JToken)backupData).ToObject<DeleteRegistryKeyBackup>();
			DoWithBaseKey(delegate(Microsoft.Win32.RegistryKey baseKey)
			{
				if (Name == null)
				{
					if (AllowRevoke)
					{
						logger.Verbose(string.Format(StringTable.Get(-1790883837), (object)Hive, (object)Key), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
						using (Microsoft.Win32.RegistryKey key2 = baseKey.CreateSubKey(Key))
						{
							RegistryPatchElement.BackupToRegistryKeyTree(deleteRegistryBackup.Tree, key2);
						}
					}
				}
				else if (AllowRevoke)
				{
					logger.Verbose(string.Format(StringTable.Get(-1790883747), (object)Hive, (object)Key, (object)Name), null, GarmeVan.Common.Contracts.Logger.LogType.GarmeVanGeneric, null);
					using (Microsoft.Win32.RegistryKey key = baseKey.OpenSubKey(Key, writable: true))
					{
						RegistryPatchElement.BackupToRegistryTreeValue(key, Name, deleteRegistryBackup.Value);
					}
				}
			});
		}
	}
}
