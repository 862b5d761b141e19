/*
 * Enumerates the capture library's devices once, at construction, and wraps each in a
 * VideoCapturingDevice sharing the given image service. Devices returns that same fixed array on
 * every call, and Dispose disposes each wrapper in turn.
 */
using System;
using System.Linq;
using GarmeVan.Modules.Contracts.Images;
using GarmeVan.Modules.Contracts.VideoCapturing;
using GarmeVan.VideoCapturing;


namespace GarmeVan.Modules.VideoCapturing
{
    public class VideoCapturing : IVideoCapturing
    {
        private readonly IVideoCapturingDevice[] CapturingDevices;

        public VideoCapturing( IImages images )
        {
            var stuff = new GarmeVan.VideoCapturing.VideoCapturing();
            CapturingDevices = stuff.Devices.Select(a => new VideoCapturingDevice( images, a )).ToArray();
        }

        #region IVideoCapturing Members

        public IVideoCapturingDevice[] Devices
        {
            get => CapturingDevices;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            foreach ( var device in Devices )
            {
                ((IDisposable)device).Dispose();
            }
        }

        #endregion
    }
}
