using System;
using System.Runtime.InteropServices;
using JetBrains.Annotations;

namespace GarmeVan.Modules.Devices.TF2000
{
    /// <summary>
    /// Wraps a TF2000 in a way to simplify usage as a proximity device.
    /// </summary>
    public class ProximitySensor : IDisposable
    {
        /// <summary>
        /// Creates a new <see cref="ProximitySensor" /> instance.
        /// </summary>
        public ProximitySensor()
        {
            device = new TF2000Device();
            device.SensorDataChanged += info => StateChangedEventHandler?.Invoke(this, Range, IsInRange);
            GetSonarParms(out var sonarParameters);
            _minRange = sonarParameters.MinDist * 2.54f;
            _maxRange = sonarParameters.MaxDist * 2.54f;
        }

        /// <summary>
        /// The currently attached event handler.
        /// </summary>
        public event ProximitySensorRangeChangedEventHandler StateChangedEventHandler;

        private readonly TF2000Device device;

        /// <summary>
        /// Gets the range in centimeters.
        /// </summary>
        [PublicAPI]
        public float Range => device.CurrentRangeInfo.CurrRange * 2.54f;

        /// <summary>
        /// Gets a value indicating whether the current <see cref="Range"/> is withing the configured limits.
        /// </summary>
        [PublicAPI]
        public bool IsInRange => device.CurrentRangeInfo.InRange == 1;

        private float _minRange;

        /// <summary>
        /// Gets the minimum range of this sensor in centimeters.
        /// </summary>
        [PublicAPI]
        public float MinRangeInCentimeters
        {
            get => _minRange;
            set
            {
                _minRange = value;
                UpdateLimits();
            }
        }

        private float _maxRange;

        /// <summary>
        /// Gets the maximum range of this sensor in centimeters.
        /// </summary>
        [PublicAPI]
        public float MaxRangeInCentimeters
        {
            get => _maxRange;
            set
            {
                _maxRange = value;
                UpdateLimits();
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SonarParameters
        {
            public short LEDFlags, PingRate, Reserved1, MinDist, MaxDist, ORDBTm, IRDBTm, StartDly;
        }

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "GetSonarParms")]
        private static extern bool GetSonarParms(out SonarParameters p0);

        [DllImport("TF2KAPI.dll", SetLastError = true, EntryPoint = "SetSonarParms")]
        private static extern bool SetSonarParms(ref SonarParameters p0);

        private void UpdateLimits()
        {
            const float cm2In = 0.393701f;

            var min = Math.Max(14f, Math.Min(59f, MinRangeInCentimeters * cm2In));
            var max = Math.Max(15f, Math.Min(60f, Math.Max(min, MaxRangeInCentimeters * cm2In)));

            GetSonarParms(out var sonarParameters);

            sonarParameters.MinDist = (short)min;
            sonarParameters.MaxDist = (short)max;

            SetSonarParms(ref sonarParameters);
        }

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
