/*
 * Exposes a coin hopper over RPC. It passes dispense requests to the library object and re-raises
 * its dispense timeout and status update events with the CCTalkDevice as sender.
 */
using CCTalk;
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class HopperFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.HopperFeatureSet>
    {
        public HopperFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.HopperFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.Hopper, featureSet)
        {
            featureSet.DispenseTimeout += FeatureSet_DispenseTimeout;
            featureSet.StatusUpdate += FeatureSet_StatusUpdate;
        }

        #region RPC Events
        [RPC(CacheType = CacheType.Never)]
        public event HopperDispenseTimeoutEventHandler DispenseTimeout;
        [RPC(CacheType = CacheType.Never)]
        public event HopperStatusUpdateEventHandler StatusUpdate;
        #endregion
        #region RPC Functions

        /// <summary>
        /// The coin count is a byte, so one request asks for 0 to 255 coins; the bool is the
        /// library's result.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public bool DispenseCoins(byte numberOfCoins)
            => featureSet.DispenseCoins(numberOfCoins);
        #endregion
        /// <summary>
        /// Passes the event id and the remaining, paid and unpaid counts on unchanged, with the
        /// owning device as sender.
        /// </summary>
        private void FeatureSet_StatusUpdate(global::CCTalk.FeatureSets.HopperFeatureSet hopper, byte eventId, byte remainingCoins, byte paidCoins, byte unpaidCoins)
        {
            StatusUpdate?.Invoke(device, eventId, remainingCoins, paidCoins, unpaidCoins);
        }

        /// <summary>
        /// Re-raises the timeout with only the device as argument, since the library event carries
        /// nothing else.
        /// </summary>
        private void FeatureSet_DispenseTimeout(global::CCTalk.FeatureSets.HopperFeatureSet hopper)
        {
            DispenseTimeout?.Invoke(device);
        }
    }
}
