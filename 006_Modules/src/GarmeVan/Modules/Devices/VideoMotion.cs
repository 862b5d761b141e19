/*
 * Turns a video capture device into a motion sensor. Starting picks a capture device, sets up and
 * enables its motion detection, and subscribes to its motion events. Each event is then forwarded
 * as MotionSensorData through FireDataGenerated. OnStart must run before OnStop, because OnStop
 * uses the device chosen at start, and both hold the same lock while changing it.
 */
using System;
using System.Drawing;
using System.Linq;
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.VideoCapturing;

namespace GarmeVan.Modules.Devices
{
    /// <summary>
    /// Motion sensor based on a video capturing device.
    /// </summary>
    [RPC("garmeVan.io.devices.device.videoMotion", CacheType.None, false, false)]
    [Device("VideoMotion")]
    public class VideoMotion : SensorBase<VideoMotionConfig, MotionSensorData>, IDisposable
    {
        private VideoCapturingDevice videoCapturingDevice;
        private readonly object syncRoot = new object();

        public VideoMotion(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
        }

        protected override void OnStart()
        {
            // With no DeviceName configured, the first enumerated device is used; otherwise it is
            // the first device whose Name equals DeviceName. First throws
            // InvalidOperationException when there is no device or none matches.
            lock (syncRoot)
            {
                var videoCapturing = new GarmeVan.VideoCapturing.VideoCapturing();
                videoCapturingDevice = string.IsNullOrEmpty(DeviceConfig.DeviceName)
                    ? videoCapturing.Devices.First()
                    : videoCapturing.Devices.First(IsConfiguredDevice);

                videoCapturingDevice.MotionDetection.FrameRate = DeviceConfig.FrameRate;
                videoCapturingDevice.MotionDetection.MotionDetected += OnMotionDetected;
                videoCapturingDevice.MotionDetection.MotionDetectionThreshold = DeviceConfig.MotionThreshold;
                // Detection is enabled only after the frame rate, the handler and the threshold
                // are in place.
                videoCapturingDevice.MotionDetection.Enabled = true;
            }
        }

        protected override void OnStop()
        {
            lock (syncRoot)
            {
                videoCapturingDevice.MotionDetection.MotionDetected -= OnMotionDetected;
                videoCapturingDevice.MotionDetection.Enabled = false;
            }
        }

        /// <summary>
        /// Only the motion level is passed on; the device and the frame are ignored.
        /// </summary>
        private void OnMotionDetected(VideoCapturingDevice device, float motionLevel, Bitmap frame)
        {
            var data = new MotionSensorData
            {
                MotionLevel = motionLevel
            };
            FireDataGenerated(data);
        }

        private bool IsConfiguredDevice(VideoCapturingDevice device)
        {
            return device.Name == DeviceConfig.DeviceName;
        }
    }
}
