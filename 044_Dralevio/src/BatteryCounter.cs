/*
 * Turns the Windows power line status into a counter value: NextValue gives 1 on mains power and 0
 * otherwise, while an Unknown status counts as not initialized and makes Initialize throw.
 */
using Dralevio.Longinus.Client.PerformanceSystem;
using System;
using System.Windows.Forms;

internal sealed class BatteryCounter : k_CounterBase
{
    public BatteryCounter(long id, ICounterDefinition counterDefinition)
        : base(id, counterDefinition)
    {
    }

    public override bool IsInitialized => SystemInformation.PowerStatus.PowerLineStatus != PowerLineStatus.Unknown;

    public override void Initialize()
    {
        if (SystemInformation.PowerStatus.PowerLineStatus == PowerLineStatus.Unknown)
            throw new Exception("The power line status is unknown.");
    }

    public override float NextValue()
    {
        // Offline and Unknown both read as 0.
        if (SystemInformation.PowerStatus.PowerLineStatus != PowerLineStatus.Online)
            return 0f;

        return 1f;
    }
}
