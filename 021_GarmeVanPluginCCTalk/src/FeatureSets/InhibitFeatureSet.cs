/*
 * Exposes the library's 16-bit inhibit status as a read-write RPC property.
 */
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class InhibitFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.InhibitFeatureSet>
    {
        public InhibitFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.InhibitFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.Inhibit, featureSet)
        {
        }

        #region RPC Properties


        /// <summary>
        /// Nothing is stored here: the getter and the setter both go to the library, so each read
        /// returns the library's current value.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public ushort InhibitStatus
        {
            get
            {
                return featureSet.InhibitStatus;
            }
            set
            {
                featureSet.InhibitStatus = value;
            }
        }
        #endregion
    }
}
