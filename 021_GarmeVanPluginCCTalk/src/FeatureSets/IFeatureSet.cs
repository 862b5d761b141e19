using JsonRPC;

namespace GarmeVan.Plugin.CCTalk.FeatureSets
{
    /// <summary>A feature set of a ccTalk device as it is published over RPC (CCTalkDevice.FeatureSets, GetFeatureSet).</summary>
    [RPC]
    public interface IFeatureSet : IRPCInstance
    {
        [RPC(CacheType = CacheType.IfNotNull)]
        FeatureSet FeatureSet { get; }
    }
}
