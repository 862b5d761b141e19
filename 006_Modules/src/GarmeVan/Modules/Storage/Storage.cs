/*
 * Keeps named JSON values in memory and mirrors some of them to encrypted files in a per-user
 * Storage folder, so they load again on the next start. The constructor creates the folder and
 * loads the entry files it can parse. After that, Create, Find and Delete work on one shared list
 * under a single lock. A runtime cache clear drops every entry not marked to survive cleanup,
 * deleting its file, and when the clear finishes the survivors are written back. StorageEntry
 * holds each value and does the actual file writes and deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Security;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Storage;

namespace GarmeVan.Modules.Storage
{
    public class Storage : IStorage
    {
        /// <summary>
        /// Folder for entry files, built from the local user data variable. It is internal so
        /// StorageEntry can place its file here.
        /// </summary>
        internal readonly string storagePath;

        /// <summary>
        /// All live entries, guarded by _lock. Names are unique because InternalCreate rejects a
        /// duplicate.
        /// </summary>
        private readonly List<IStorageEntry> _entries = new List<IStorageEntry>();
        private readonly object _lock = new object();

        public Storage(IEnvironment environment, IRuntime runtime)
        {
            storagePath = environment.Expand($"%{WellKnownEnvironmentVariables.KeyLocalUserData}%\\Storage\\");

            runtime.CacheClearStarted += RuntimeOnCacheClearStarted;
            // When the runtime finishes clearing, non-surviving entries are dropped again, the
            // folder is recreated if needed and the survivors' files are rewritten, so they are on
            // disk after the clear.
            runtime.CacheClearFinished += () =>
            {
                ClearCache();
                EnsureDirectoryExists();
                WritePermanentEntries();
            };

            // The folder must exist before ReadPermanentEntries enumerates it, since
            // Directory.EnumerateFiles throws on a missing directory.
            EnsureDirectoryExists();
            ReadPermanentEntries();
        }

        private void RuntimeOnCacheClearStarted()
        {
            ClearCache();
        }

        /// <summary>
        /// Disposes every entry and empties the list without calling NotifyDeleted, so entry files
        /// stay on disk and Deleted is not raised.
        /// </summary>
        public void Dispose()
        {
            lock (_lock)
            {
                foreach (var entry in All)
                {
                    entry.Dispose();
                }

                _entries.Clear();
            }
        }

        public IStorageEntry[] All
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy, so callers can iterate while other threads change the list.
                    return _entries.ToArray();
                }
            }
        }

        /// <summary>
        /// A permanent entry gets a fresh Guid that becomes its file name and is written at once. A
        /// non-permanent entry ignores permanentEventAfterCleanup and is removed by every cache
        /// clear.
        /// </summary>
        public IStorageEntry Create(string name, JToken value, bool permanent = false, bool permanentEventAfterCleanup = false)
        {
            return InternalCreate(name, value, permanent ? Guid.NewGuid() : Guid.Empty, true, permanentEventAfterCleanup);
        }

        public IStorageEntry FindOrCreate(string name, JToken defaultValue, bool permanent, bool permanentEventAfterCleanup = false)
        {
            // The lock is held across Find and Create, so two callers cannot both miss and then
            // collide on the name. The monitor is reentrant, so the nested locks do not block.
            lock (_lock)
            {
                return Find(name) ?? Create(name, defaultValue, permanent, permanentEventAfterCleanup);
            }
        }

        public IStorageEntry Find(string name)
        {
            lock (_lock)
            {
                return _entries.FirstOrDefault(e => e.Name == name);
            }
        }

        public void Delete(IStorageEntry entry)
        {
            lock (_lock)
            {
                // Only an entry still in the list is torn down: its file is removed, Deleted is
                // raised and it is disposed. A second Delete of the same entry does nothing.
                if (_entries.Remove(entry))
                {
                    ((StorageEntry)entry).NotifyDeleted();
                    entry.Dispose();
                }
            }
        }

        /// <summary>
        /// writeToDisk is false when loading, because the file already exists. The survive-cleanup
        /// flag is kept only for permanent entries, so every surviving entry has a file path.
        /// </summary>
        private IStorageEntry InternalCreate(string name, JToken value, Guid permanentId, bool writeToDisk, bool permanentEvenAfterCleanup)
        {
            lock (_lock)
            {
                if (_entries.Any(e => e.Name == name))
                {
                    throw new ArgumentException("Storage entry with name " + name + " already exists", "name");
                }

                StorageEntry entry;
                if (permanentId != Guid.Empty)
                {
                    entry = new StorageEntry(this, name, value, permanentId, permanentEvenAfterCleanup);
                    if (writeToDisk)
                    {
                        entry.PersistToFile();
                    }
                }
                else
                {
                    entry = new StorageEntry(this, name, value, Guid.Empty, false);
                }

                _entries.Add(entry);
                return entry;
            }
        }

        private void ClearCache()
        {
            lock (_lock)
            {
                // Re-searches on each pass instead of enumerating, because removing from _entries
                // during enumeration would throw. A permanent entry not marked to survive also
                // loses its file here.
                while (_entries.Any(e => !e.IsPermanentEvenAfterCleanup))
                {
                    var entry = _entries.First(e => !e.IsPermanentEvenAfterCleanup);
                    if (_entries.Remove(entry))
                    {
                        ((StorageEntry)entry).NotifyDeleted();
                        entry.Dispose();
                    }
                }
            }
        }

        private void WritePermanentEntries()
        {
            lock (_lock)
            {
                foreach (var entry in _entries.Where(e => e.IsPermanentEvenAfterCleanup))
                {
                    ((StorageEntry)entry).PersistToFile();
                }
            }
        }

        private void ReadPermanentEntries()
        {
            lock (_lock)
            {
                foreach (var path in Directory.EnumerateFiles(storagePath, "*.ss-entry", SearchOption.TopDirectoryOnly))
                {
                    try
                    {
                        // A file whose name is not a Guid throws here and is skipped by the catch
                        // below.
                        var uuid = Guid.Parse(Path.GetFileNameWithoutExtension(path));

                        var fileContents = File.ReadAllText(path).Trim();
                        if (string.IsNullOrEmpty(fileContents))
                        {
                            continue;
                        }

                        string contents;
                        bool cleanUp;
                        // Text starting with '{' is taken as plain JSON, and anything else is
                        // decrypted first. Plain files are saved again through PersistToFile
                        // afterwards, which replaces them with the encrypted form.
                        if (fileContents.StartsWith("{"))
                        {
                            contents = fileContents;
                            cleanUp = true;
                        }
                        else
                        {
                            contents = StringCipher.Decrypt(fileContents, "86368f57-663d-44a2-9234-14f7f2431cd9");
                            cleanUp = false;
                        }

                        var json = JObject.Parse(contents);

                        var name = json["Name"].Value<string>();
                        var value = json["Value"];
                        // Files without this field load as not surviving cleanup.
                        var permanentEvenAfterCleanup = json["PermanentEvenAfterCleanup"]?.Value<bool>() ?? false;

                        // If an earlier file already loaded this name, InternalCreate throws, so
                        // this file is skipped and left on disk.
                        var entry = InternalCreate(name, value, uuid, false, permanentEvenAfterCleanup);
                        if (cleanUp)
                        {
                            ((StorageEntry)entry).PersistToFile();
                        }
                    }
                    catch (Exception)
                    {
                        // ignore it
                    }
                }
            }
        }

        private void EnsureDirectoryExists()
        {
            lock (_lock)
            {
                if (Directory.Exists(storagePath))
                {
                    return;
                }

                Directory.CreateDirectory(storagePath);
            }
        }
    }
}
