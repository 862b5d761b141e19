using JsonRPC;
using GarmeVan.Configuration;

namespace GarmeVan.Modules.Contracts.PathResolver
{
    /// <summary>Remaps and expands paths.</summary>
    [RPC("garmeVan.pathResolver")]
    public interface IPathResolver
    {
        [RPC(CacheType = CacheType.Never)]
        PathRemappingConfig[] Remappings { get; }

        [RPC]
        string Resolve(string path);

        [RPC]
        void AddRemapping(PathRemappingConfig remapping);

        [RPC]
        void AddRemappings(PathRemappingConfig[] remappings);

        [RPC]
        void RemoveRemapping(string fromPath);
    }
}
