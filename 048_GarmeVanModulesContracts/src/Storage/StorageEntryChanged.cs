/*
 * Declares a change callback that receives the entry and a JToken value.
 */
using Newtonsoft.Json.Linq;

namespace GarmeVan.Modules.Contracts.Storage
{
    public delegate void StorageEntryChanged(IStorageEntry entry, JToken value);
}
