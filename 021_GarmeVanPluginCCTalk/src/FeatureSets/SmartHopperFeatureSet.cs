using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    public class SmartHopperFeatureSet : FeatureSetBase<global::CCTalk.FeatureSets.SmartHopperFeatureSet>
    {
        public SmartHopperFeatureSet(IMessageHandler messageHandler, CCTalkDevice device, global::CCTalk.FeatureSets.SmartHopperFeatureSet featureSet)
            : base(messageHandler, device, FeatureSet.SmartHopper, featureSet)
        {
        }
    }
}
