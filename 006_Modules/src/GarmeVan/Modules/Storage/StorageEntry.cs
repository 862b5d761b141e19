/*
 * Holds one named JSON value for Storage behind its own lock. When the entry is permanent, it
 * mirrors the value to an encrypted file named after its Guid. Setting Value rewrites that file
 * and raises Changed. Storage calls NotifyDeleted to remove the file and raise Deleted, and calls
 * PersistToFile when saving or reloading.
 */
using System;
using System.IO;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Security;
using GarmeVan.Modules.Contracts.Storage;

namespace GarmeVan.Modules.Storage
{
    public class StorageEntry : RPCLifeTimeAwareInstance, IStorageEntry
    {
        private readonly Storage _storage;
        private readonly string _filePath;
        private readonly object _lock = new object();
        private readonly bool _permanentEvenAfterCleanup;
        private JToken _value;
        private readonly string _name;

        public StorageEntry(Storage storage, string name, JToken value, Guid permanentId, bool permanentEvenAfterCleanup)
        {
            _storage = storage;
            _name = name;
            _value = value;
            _permanentEvenAfterCleanup = permanentEvenAfterCleanup;
            if (permanentId != Guid.Empty)
            {
                // Only permanent entries get a path, and a null path is what makes IsPermanent
                // false.
                _filePath = Path.Combine(storage.storagePath, $"{permanentId}.ss-entry");
            }
        }


        public string Name => _name;

        public JToken Value
        {
            get
            {
                lock (_lock)
                {
                    return _value;
                }
            }
            // Changed is raised while _lock is held and after the file write, so handlers see the
            // saved value before another thread can set a new one.
            set
            {
                lock (_lock)
                {
                    _value = value;
                    if (IsPermanent)
                    {
                        PersistToFile();
                    }

                    Changed?.Invoke(this, value);
                }
            }
        }

        public bool IsPermanent => _filePath != null;

        public bool IsPermanentEvenAfterCleanup => _permanentEvenAfterCleanup;

        public void Delete()
        {
            // Goes through Storage, so the entry leaves the shared list before its file is deleted
            // and it is disposed.
            _storage.Delete(this);
        }

        public event StorageEntryDeleted Deleted;
        public event StorageEntryChanged Changed;

        /// <summary>
        /// Storage calls this only after removing the entry from its list. A file that is already
        /// missing is tolerated.
        /// </summary>
        internal void NotifyDeleted()
        {
            lock (_lock)
            {
                if (IsPermanent)
                {
                    if (File.Exists(_filePath))
                    {
                        File.Delete(_filePath);
                    }
                }

                Deleted?.Invoke(this);
            }
        }

        /// <summary>
        /// Reading Value re-enters _lock, which the monitor allows. Each call rewrites the whole
        /// file with the name, value and cleanup flag. _filePath must be set, and Storage ensures
        /// this by calling here only for permanent entries.
        /// </summary>
        internal void PersistToFile()
        {
            lock (_lock)
            {
                var entryData = new JObject
                {
                    ["Name"] = Name,
                    ["Value"] = Value,
                    ["PermanentEvenAfterCleanup"] = _permanentEvenAfterCleanup
                };
                var json = entryData.ToString(Newtonsoft.Json.Formatting.Indented);

                var enc = StringCipher.Encrypt(json, "86368f57-663d-44a2-9234-14f7f2431cd9");
                File.WriteAllText(_filePath, enc);
            }
        }
    }
}
