/*
 * Motion detection settings for one capture device, all settable: an on/off switch, a float
 * threshold, zones as System.Drawing rectangles and a visualization mode. The MotionDetected
 * event's handler gets the device, a motion level and the frame.
 */
using System.Drawing;

using JsonRPC;

using GarmeVan.VideoCapturing;

namespace GarmeVan.Modules.Contracts.VideoCapturing
{
    [RPC("garmeVan.io.videoCapturing.device.motionDetection")]
    public interface IMotionDetection : IRPCLifeTimeAwareInstance
    {
        [RPC(CacheType = CacheType.Never)]
        bool Enabled { get; set; }

        [RPC(CacheType = CacheType.Never)]
        float MotionDetectionThreshold { get; set; }

        [RPC(CacheType = CacheType.Never)]
        Rectangle[] MotionZones { get; set; }

        [RPC(CacheType = CacheType.Never)]
        MotionVisualizationMode VisualizationMode { get; set; }

        [RPC(CacheType = CacheType.Never)]
        event MotionDetectedEventHandler MotionDetected;
    }
}
