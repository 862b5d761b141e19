/*
 * A capture device exposed over JsonRPC. It reports its name, its resolution as a System.Drawing
 * Size and its capture state, and it owns its motion detection settings. Capturing is started and
 * stopped explicitly. Frames can be taken one at a time through the awaitable GrabImage or
 * received through the FrameReady event.
 */
using System.Drawing;
using System.Threading.Tasks;

using JsonRPC;

using GarmeVan.Modules.Contracts.Images;

namespace GarmeVan.Modules.Contracts.VideoCapturing
{
    [RPC("garmeVan.io.videoCapturing.device")]
    public interface IVideoCapturingDevice : IRPCLifeTimeAwareInstance
    {
        [RPC(CacheType = CacheType.Never)]
        IMotionDetection MotionDetection { get; }

        [RPC(CacheType = CacheType.Never)]
        Size Resolution { get; }

        [RPC(CacheType = CacheType.Never)]
        bool IsCapturing { get; }

        [RPC(CacheType = CacheType.Never)]
        string Name { get; }

        /// <summary>
        /// Gets and sets the frame rate in frames per second.
        /// </summary>
        [RPC(CacheType = CacheType.Never)]
        int FrameRate { get; set; }

        [RPC(CacheType = CacheType.Never)]
        void StartCapturing();

        [RPC(CacheType = CacheType.Never)]
        void StopCapturing();

        [RPC(CacheType = CacheType.Never)]
        Task<IImage> GrabImage();

        [RPC(CacheType = CacheType.Never)]
        event FrameReadyEventHandler FrameReady;
    }
}
