/*
 * Re-raises the library's money accepted and rejected events over RPC, with the CCTalkDevice as
 * sender and the money info and value unchanged.
 */
using CCTalk;
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class MoneyFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.MoneyFeatureSet>
    {
        public MoneyFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.MoneyFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.Money, featureSet)
        {
            featureSet.Accepted += FeatureSet_Accepted;
            featureSet.Rejected += FeatureSet_Rejected;
        }

        #region RPC Events
        [RPC(CacheType = CacheType.Never)]
        public event MoneyEventHandler Accepted;
        [RPC(CacheType = CacheType.Never)]
        public event MoneyEventHandler Rejected;
        #endregion
        /// <summary>
        /// Both handlers swap the library sender for the owning device and do nothing when no one
        /// has subscribed.
        /// </summary>
        private void FeatureSet_Rejected(global::CCTalk.FeatureSets.MoneyFeatureSet featureSet, MoneyInfo moneyInfo, decimal value)
        {
            Rejected?.Invoke(device, moneyInfo, value);
        }

        private void FeatureSet_Accepted(global::CCTalk.FeatureSets.MoneyFeatureSet featureSet, MoneyInfo moneyInfo, decimal value)
        {
            Accepted?.Invoke(device, moneyInfo, value);
        }
    }
}
