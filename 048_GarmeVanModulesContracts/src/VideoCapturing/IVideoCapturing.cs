/*
 * Entry point that lists the available capture devices as an array.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.VideoCapturing
{
    [RPC("garmeVan.io.videoCapturing")]
    public interface IVideoCapturing
    {
        [RPC(CacheType = CacheType.Never)]
        IVideoCapturingDevice[] Devices { get; }
    }
}
