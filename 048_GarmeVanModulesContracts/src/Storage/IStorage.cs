/*
 * Declares a named JSON value store over JSON-RPC whose entries each hold a JToken. Entries can be
 * listed, created, found, found or created, and deleted.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Contracts.Storage
{
    [RPC("garmeVan.storage")]
    public interface IStorage
    {
        [RPC]
        IStorageEntry[] All { get; }

        /// <summary>
        /// Both permanence flags default to false, here and in FindOrCreate.
        /// </summary>
        [RPC]
        IStorageEntry Create(string name, JToken value, bool permanent = false, bool permanentEventAfterCleanup = false);

        [RPC]
        IStorageEntry Find(string name);

        [RPC]
        IStorageEntry FindOrCreate(string name, JToken defaultValue, bool permanent = false, bool permanentEventAfterCleanup = false);

        [RPC]
        void Delete(IStorageEntry entry);
    }
}
