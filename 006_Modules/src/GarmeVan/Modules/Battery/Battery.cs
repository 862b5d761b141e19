/*
 * Reports battery presence, charge and AC power state from SystemInformation.PowerStatus.
 */
using GarmeVan.Modules.Contracts.Battery;
using System.Windows.Forms;

namespace GarmeVan.Modules.Battery
{
    public class Battery : IBattery
    {
        /// <summary>
        /// The framework's value is passed on without scaling.
        /// </summary>
        public float RemainingChargePercentage => SystemInformation.PowerStatus.BatteryLifePercent;

        public bool HasBattery =>
            SystemInformation.PowerStatus.BatteryChargeStatus != BatteryChargeStatus.NoSystemBattery
            && SystemInformation.PowerStatus.BatteryChargeStatus != BatteryChargeStatus.Unknown;

        /// <summary>
        /// True when a battery exists and the power line is online, regardless of charge level.
        /// </summary>
        public bool IsLoading =>
            HasBattery && SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Online;

        public void Dispose()
        {
        }
    }
}
