using Dralevio.Longinus.Client.PerformanceSystem;
using System.Windows.Forms;

/// <summary>
/// Battery Information provider using SystemInformation
/// </summary>
internal sealed class BatteryLifeCounter : k_CounterBase
{
    #region Constructor

    public BatteryLifeCounter(long p_lInstanceId, ICounterDefinition p_counterDefinition)
        : base(p_lInstanceId, p_counterDefinition)
    {
    }

    #endregion Constructor

    #region k_CounterBase Members

    /// <summary>
    /// Property "Is Initialized"
    /// </summary>
    public override bool IsInitialized
    {
        get
        {
            // not used, always available
            return true;
        }
    }

    /// <summary>
    /// Init
    /// </summary>
    public override void Initialize()
    {
        // not used, always available
    }

    /// <summary>
    /// Called by generic processor
    /// </summary>
    public override float NextValue()
    {
        return SystemInformation.PowerStatus.BatteryLifePercent * 100;
    }

    #endregion k_CounterBase Members
}
