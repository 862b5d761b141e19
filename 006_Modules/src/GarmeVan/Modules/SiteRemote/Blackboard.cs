/*
 * Adapts IBlackboardService to IBlackboard by forwarding each read, write and remove call
 * unchanged to the wrapped service.
 */
using GarmeVan.Modules.Contracts.SiteRemote;
using GarmeVan.SiteRemote;

namespace GarmeVan.Modules.SiteRemote
{
    public class Blackboard : IBlackboard
    {
        readonly IBlackboardService blackboard;

        public Blackboard(IBlackboardService blackboardService)
        {
            blackboard = blackboardService;
        }

        /// <inheritdoc />
        public BlackboardEntry[] GetEntriesByPrefix(string keySearchPattern)
        {
            // No filtering happens here; matching against the pattern is left to the service's
            // GetAll.
            return blackboard.GetAll(keySearchPattern);
        }

        /// <inheritdoc />
        public void SetValueByKey(string key, object value)
        {
            blackboard.Set(key, value);
        }

        /// <inheritdoc />
        public void RemoveValueByKey(string key)
        {
            blackboard.Remove(key);
        }
    }
}
