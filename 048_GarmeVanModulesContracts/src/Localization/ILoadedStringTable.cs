/*
 * Named string table exposed as an RPC instance: GetString looks up an id with optional options,
 * and AvailableLanguages has no RPC attribute.
 */
using JsonRPC;
using GarmeVan.Common;

namespace GarmeVan.Modules.Contracts.Localization
{
    [RPC("garmeVan.localization.stringtable")]
    public interface ILoadedStringTable : IRPCInstance
    {
        [RPC(CacheType = CacheType.Immutable)]
        string Name { get; }

        string[] AvailableLanguages { get; }

        [RPC]
        string GetString(string id, GetStringOptions options = null);

        [RPC]
        event GarmeVan.Common.StringTable.DefaultLocaleUsedForStringEventHandler DefaultLocaleUsedForString;
    }
}
