/*
 * Exposes a key-value blackboard over JSON-RPC that is read in bulk by key prefix pattern and
 * written or removed one key at a time.
 */
using JsonRPC;
using GarmeVan.SiteRemote;

namespace GarmeVan.Modules.Contracts.SiteRemote
{
    [RPC("garmeVan.siteRemote.blackboard")]
    public interface IBlackboard
    {
        [RPC]
        BlackboardEntry[] GetEntriesByPrefix(string keySearchPattern);

        [RPC]
        void RemoveValueByKey(string key);

        [RPC]
        void SetValueByKey(string key, object value);
    }
}
