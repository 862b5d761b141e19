/*
 * Offers PIN entry on the device as a single RPC function.
 */
using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class PinCapableFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.PinCapableFeatureSet>
    {
        public PinCapableFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.PinCapableFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.Pin, featureSet)
        {
        }

        #region RPC Functions
        /// <summary>
        /// The four bytes are passed to the library in the order given.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        public void EnterPin(byte pin1, byte pin2, byte pin3, byte pin4)
            => featureSet.EnterPin(pin1, pin2, pin3, pin4);
        #endregion
    }
}
