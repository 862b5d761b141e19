/*
 * Declares a deletion callback that receives the affected storage entry.
 */
namespace GarmeVan.Modules.Contracts.Storage
{
    public delegate void StorageEntryDeleted(IStorageEntry entry);
}
