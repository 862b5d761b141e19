/*
 * Callback for a captured frame, giving the device and the image.
 */
using GarmeVan.Modules.Contracts.Images;

namespace GarmeVan.Modules.Contracts.VideoCapturing
{
    public delegate void FrameReadyEventHandler(IVideoCapturingDevice device, IImage frame);
}
