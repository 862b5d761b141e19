/*
 * Offers the library's emergency stop as a single RPC function.
 */
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class EmergencyStopCapableFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.EmergencyStopCapableFeatureSet>
    {
        public EmergencyStopCapableFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.EmergencyStopCapableFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.EmergencyStop, featureSet)
        {
        }

        #region RPC Functions
        /// <summary>
        /// The RPC name Stop maps to the library's EmergencyStop; this is separate from the
        /// device's StopListening and OnStop.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public void Stop()
            => featureSet.EmergencyStop();
        #endregion
    }
}
