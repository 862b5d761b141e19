/*
 * Callback on detected motion, carrying the device, a float motion level and the frame.
 */
using GarmeVan.Modules.Contracts.Images;

namespace GarmeVan.Modules.Contracts.VideoCapturing
{
    public delegate void MotionDetectedEventHandler(IVideoCapturingDevice device, float motionLevel, IImage frame);
}
