using CCTalk.Devices;

namespace CCTalk;

/// <summary>
/// Base class for all feature sets.
/// </summary>
public abstract class FeatureSetBase : IFeatureSet
{
    /// <summary>
    ///     The <see cref="Device"/> which this feature set is associated with.
    /// </summary>
    public Device Device { get; }

    /// <summary>
    ///     Initializes a new instance of the <see cref="FeatureSetBase"/> class.
    /// </summary>
    /// <param name="device">
    ///     The <see cref="Device"/> to associate with this feature set.
    /// </param>
    protected FeatureSetBase(Device device)
    {
        Device = device;
    }

    /// <summary>
    ///     This method will be invoked when the device communication loop starts.
    /// </summary>
    public virtual void OnStart()
    {
    }

    /// <summary>
    ///     This method will be invoked when the device communication loop stops.
    /// </summary>
    public virtual void OnStop()
    {
    }
}
