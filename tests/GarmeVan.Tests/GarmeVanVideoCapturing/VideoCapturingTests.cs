using System.Drawing;
using System.Threading;
using AForge.Video.DirectShow;
using GarmeVan.VideoCapturing;
using Xunit;

namespace GarmeVan.Tests.GarmeVanVideoCapturing
{
    public class VideoCapturingTests
    {
        static VideoCapturingTests()
        {
            FilterInfoCollection.StandInCameras.Clear();
            FilterInfoCollection.StandInCameras.Add("Cam A");
        }

        [Fact]
        public void ListsTheCameras()
        {
            var devices = new VideoCapturing.VideoCapturing().Devices;
            Assert.Equal(new[] { "Cam A" }, System.Array.ConvertAll(devices, d => d.Name));
        }

        [Fact] // frames are limited to FrameRate; GrabImage hands one frame
        public async System.Threading.Tasks.Task StreamsFramesAtTheFrameRateAndGrabsOne()
        {
            var capturing = new VideoCapturing.VideoCapturing();
            var device = capturing.Devices[0];
            int frames = 0;
            capturing.FrameReady += (d, frame) => Interlocked.Increment(ref frames);
            device.FrameRate = 4;
            device.StartCapturing();
            Thread.Sleep(1100);
            device.StopCapturing();
            Assert.InRange(frames, 2, 6);
            Assert.Equal(new Size(160, 120), device.Resolution);
            using (var image = await device.GrabImage())
                Assert.Equal(160, image.Width);
        }

        [Fact] // the camera stays on while motion detection still uses it
        public void DetectsMotionWhileAnyUserHoldsTheCamera()
        {
            var capturing = new VideoCapturing.VideoCapturing();
            var device = capturing.Devices[0];
            var motion = new ManualResetEventSlim();
            float level = 0;
            capturing.MotionDetected += (d, l, frame) => { level = l; motion.Set(); };
            device.MotionDetection.MotionDetectionThreshold = 0.01f;
            device.MotionDetection.VisualizationMode = MotionVisualizationMode.Blob;
            device.StartCapturing();
            device.MotionDetection.Enabled = true;
            device.StopCapturing();
            Assert.True(motion.Wait(3000));
            device.MotionDetection.Enabled = false;
            Assert.InRange(level, 0.01f, 1f);
        }
    }
}
