using System;
using JetBrains.Annotations;

namespace GarmeVan.Modules.Devices.TF2000
{
    /// <summary>
    /// Wraps a TF2000 in a way to simplify usage as a mat sensor device.
    /// </summary>
    public class MatSensor : IDisposable
    {
        /// <summary>
        /// Creates a new <see cref="MatSensor" /> instance.
        /// </summary>
        public MatSensor()
        {
            device = new TF2000Device();
            device.SensorDataChanged += info => StateChangedEventHandler?.Invoke(this, IsPressed);
        }

        /// <summary>
        /// The currently attached event handler.
        /// </summary>
        public event MatStateChangedEventHandler StateChangedEventHandler;

        private readonly TF2000Device device;

        /// <summary>
        /// Returns a value indicating whether the mat is pressed.
        /// </summary>
        [PublicAPI] public bool IsPressed => device.CurrentRangeInfo.InRange == 1;

        [PublicAPI]
        public void WatchForChanges(TimeSpan checkInterval)
        {
            device.WatchForChanges(checkInterval);
        }

        public void Dispose()
        {
            device.Dispose();
        }
    }
}
