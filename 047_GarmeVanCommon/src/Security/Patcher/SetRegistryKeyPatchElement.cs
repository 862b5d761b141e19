/*
 * Writes a registry value, or only creates a subkey when Name is null, and records enough to undo
 * the change. Apply works inside DoWithBaseKey and fills a SetRegistryKeyBackup saying whether the
 * subkey or the value was new, plus the old value. That backup is returned as JSON when
 * AllowRevoke is set. Revoke reads it back and then deletes the created subkey, deletes the
 * created value, or writes the old value back.
 */
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;

namespace GarmeVan.Common.Security.Patcher
{
    public class SetRegistryKeyPatchElement : RegistryPatchElement
    {
        /// <summary>
        /// When true, an existing value is left alone and Apply returns no backup.
        /// </summary>
        public bool CreateOnly;
        public RegistryValueKind ValueKind;
        public JToken Value;

        public override JObject Apply()
        {
            base.Apply();

            SetRegistryKeyBackup setRegistryKeyBackup = new SetRegistryKeyBackup();

            return DoWithBaseKey(baseKey =>
            {
                if (Name == null)
                {
                    using (var existingKey = baseKey.OpenSubKey(Key, true))
                    {
                        if (existingKey != null)
                        {
                            // An existing subkey means there is nothing to do; returning null also
                            // yields no backup, so a key this element did not create is never
                            // deleted on revoke.
                            return null;
                        }
                    }

                    logger.Verbose(string.Format("Create subkey {0}\\{1}", Hive, Key), null, LogType.GarmeVanGeneric);
                    // The created handle is disposed at once, because only the key's existence
                    // matters here.
                    using (baseKey.CreateSubKey(Key)) { }
                    setRegistryKeyBackup.WasNewSubTree = true;
                }
                else
                {
                    // Opened writable. A missing key is created and flagged so that Revoke deletes
                    // the whole subkey instead of restoring a value.
                    var targetKey = baseKey.OpenSubKey(Key, true);
                    if (targetKey == null)
                    {
                        setRegistryKeyBackup.WasNewSubTree = true;
                        targetKey = baseKey.CreateSubKey(Key);
                    }

                    var oldValue = targetKey.GetValue(Name);
                    if (oldValue != null)
                    {
                        if (CreateOnly)
                        {
                            // Disposed here because this early return skips the using block below.
                            targetKey.Dispose();
                            return null;
                        }

                        // The old value is converted with the element's ValueKind, which Revoke
                        // uses again to turn it back into a registry value.
                        setRegistryKeyBackup.OldValue = GetJTokenValue(ValueKind, oldValue);
                    }
                    else
                    {
                        setRegistryKeyBackup.WasNewValue = true;
                    }

                    var val = GetValue(ValueKind, Value);
                    logger.Verbose(string.Format("Set {0}\\{1}\\{2} -> {3}", Hive, Key, Name, val), null, LogType.GarmeVanGeneric);
                    using (targetKey)
                    {
                        targetKey.SetValue(Name, val);
                    }
                }

                // Example: the key exists and the value is absent, giving WasNewSubTree false,
                // WasNewValue true and OldValue null; Revoke then deletes only that value.
                if (AllowRevoke)
                    return JObject.FromObject(setRegistryKeyBackup);
                else return null;
            });
        }

        public override void Revoke(JObject backupData)
        {
            base.Revoke(backupData);

            var setRegistryKeyBackup = backupData.ToObject<SetRegistryKeyBackup>();

            DoWithBaseKey(baseKey =>
            {
                // A new subtree takes priority: the whole subkey is removed and the value flags
                // are ignored.
                if (setRegistryKeyBackup.WasNewSubTree)
                {
                    logger.Verbose(string.Format("Remove subkey {0}\\{1}", Hive, Key), null, LogType.GarmeVanGeneric);
                    baseKey.DeleteSubKey(Key);
                }
                else if (Name != null)
                {
                    using (var targetKey = baseKey.OpenSubKey(Key, true))
                    {
                        if (targetKey != null)
                        {
                            if (setRegistryKeyBackup.WasNewValue)
                            {
                                logger.Verbose(string.Format("Remove {0}\\{1}\\{2}", Hive, Key, Name), null, LogType.GarmeVanGeneric);
                                // Checked first so that a value that is already gone is not
                                // deleted.
                                if (targetKey.GetValue(Name) != null)
                                {
                                    targetKey.DeleteValue(Name);
                                }
                            }
                            else
                            {
                                var oldValue = GetValue(ValueKind, setRegistryKeyBackup.OldValue);
                                logger.Verbose(string.Format("Revoke {0}\\{1}\\{2} -> {3}", Hive, Key, Name, oldValue), null, LogType.GarmeVanGeneric);
                                targetKey.SetValue(Name, oldValue);
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Written by JObject.FromObject in Apply and read by ToObject in Revoke, so these field
        /// names make up the stored backup format.
        /// </summary>
        public class SetRegistryKeyBackup
        {
            public bool WasNewSubTree;

            public bool WasNewValue;

            public JToken OldValue;
        }
    }
}
