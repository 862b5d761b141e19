using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GarmeVan.Modules.Devices.TF2000
{
    /// <summary>
    /// Manages a connection to a TF2000 ultrasonic range sensor.
    /// </summary>
    public class TF2000Device : IDisposable
    {
        private readonly ManualResetEventSlim cancellationHandle = new ManualResetEventSlim(false);
        private Thread monitorThread;
        private SensorDataChangedEventHandler sensorDataChangedHandler;

        /// <summary>
        /// Creates a new <see cref="TF2000Device" /> instance and instantly initializes the communication with the device.
        /// </summary>
        public TF2000Device()
        {
            if (!USBConnect(out var deviceId))
                throw new InvalidOperationException($"Could not connect to the TF2000 device (error {GetLastLibErr()}).");
            HaltKBSends(true);
            DeviceId = deviceId;
        }

        /// <summary>
        /// Gets the ID of the connected device.
        /// </summary>
        public long DeviceId { get; }

        /// <summary>
        /// The currently attached event handler.
        /// </summary>
        public event SensorDataChangedEventHandler SensorDataChanged
        {
            add
            {
                SensorDataChangedEventHandler newHandler, oldHandler;
                do
                {
                    oldHandler = sensorDataChangedHandler;
                    newHandler = (SensorDataChangedEventHandler)Delegate.Combine(oldHandler, value);
                } while (oldHandler != Interlocked.CompareExchange(ref sensorDataChangedHandler, newHandler, oldHandler));
            }
            remove
            {
                SensorDataChangedEventHandler newHandler, oldHandler;
                do
                {
                    oldHandler = sensorDataChangedHandler;
                    newHandler = (SensorDataChangedEventHandler)Delegate.Remove(oldHandler, value);
                } while (oldHandler != Interlocked.CompareExchange(ref sensorDataChangedHandler, newHandler, oldHandler));
            }
        }

        /// <summary>
        /// Starts monitoring the sensor to detect changes.
        /// </summary>
        /// <param name="checkInterval">The interval in which to check for changes.</param>
        public void WatchForChanges(TimeSpan checkInterval)
        {
            void ThreadAction()
            {
                var range = CurrentRangeInfo;
                while(!cancellationHandle.Wait(checkInterval))
                {
                    var newRange = CurrentRangeInfo;

                    if (range.InRange != newRange.InRange || range.CurrRange != newRange.CurrRange)
                    {
                        range = newRange;
                        sensorDataChangedHandler?.Invoke(newRange);
                    }
                }
            }

            monitorThread = new Thread(ThreadAction);
            monitorThread.Start();
        }

        /// <summary>
        /// Gets the current info about the sensor.
        /// </summary>
        public RangeInfo CurrentRangeInfo
        {
            get
            {
                GetObjRangeInfo(out var result);
                return result;
            }
        }

        /// <summary>
        /// Stops monitoring the sensor for changes, disconnects the device and releases all used resources.
        /// </summary>
        public void Dispose()
        {
            cancellationHandle.Set();
            monitorThread?.Join();
            monitorThread = null;
            USBDisconnect();
        }

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "USBConnect")]
        private static extern bool USBConnect(out long p0);

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "HaltKBSends")]
        private static extern bool HaltKBSends(bool p0);

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "USBDisconnect")]
        private static extern bool USBDisconnect();

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "GetLastLibErr")]
        private static extern long GetLastLibErr();

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "GetLibVersion")]
        private static extern bool GetLibVersion(out short p0, out short p1, out short p2);

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "GetObjRangeInfo")]
        private static extern bool GetObjRangeInfo(out RangeInfo p0);
    }
}
