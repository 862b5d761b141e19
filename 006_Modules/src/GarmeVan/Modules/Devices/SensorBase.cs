/*
 * Keeps the latest reading of a generic sensor and publishes each reading through two events: a
 * typed one and one carrying the payload as object. Handlers are added and removed with lock-free
 * compare-and-swap loops on private delegate fields, so concurrent subscriptions do not overwrite
 * each other. Derived sensors publish by calling FireDataGenerated, and resetting stored device
 * data also clears the latest reading. The second generic variant fixes the configuration to the
 * plain SensorConfig.
 */
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Modules.Devices;

/// <summary>
/// Sensor base class.
/// </summary>
public abstract class SensorBase<TDeviceConfig, TSensorData> : DeviceBase<TDeviceConfig>, ISensor<TSensorData>
  where TDeviceConfig : ISensorConfig, new()
{
  protected SensorBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container) { }

  /// <inheritdoc />
  public ISensorConfig SensorConfig => DeviceConfig;

  /// <inheritdoc />
  public TSensorData LastData { get; private set; }

  private DataGeneratedEventHandler<object> _rawDataGenerated;
  private DataGeneratedEventHandler<TSensorData> _dataGenerated;

  /// <inheritdoc />
  public event DataGeneratedEventHandler<TSensorData> DataGenerated
  {
    add
    {
      DataGeneratedEventHandler<TSensorData> oldHandler, newHandler;
      do
      {
        oldHandler = _dataGenerated;
        // Combine builds a new delegate; CompareExchange stores it only if the field still holds
        // oldHandler, otherwise another thread changed it and the loop retries with the fresh
        // value.
        newHandler = (DataGeneratedEventHandler<TSensorData>)System.Delegate.Combine(oldHandler, value);
      } while (System.Threading.Interlocked.CompareExchange(ref _dataGenerated, newHandler, oldHandler) != oldHandler);
    }
    remove
    {
      DataGeneratedEventHandler<TSensorData> oldHandler, newHandler;
      do
      {
        oldHandler = _dataGenerated;
        // Removing a handler that is not subscribed returns the same list, so the swap succeeds on
        // the first pass without changes.
        newHandler = (DataGeneratedEventHandler<TSensorData>)System.Delegate.Remove(oldHandler, value);
      } while (System.Threading.Interlocked.CompareExchange(ref _dataGenerated, newHandler, oldHandler) != oldHandler);
    }
  }

  /// <inheritdoc />
  public event DataGeneratedEventHandler<object> RawDataGenerated
  {
    add
    {
      DataGeneratedEventHandler<object> oldHandler, newHandler;
      do
      {
        oldHandler = _rawDataGenerated;
        newHandler = (DataGeneratedEventHandler<object>)System.Delegate.Combine(oldHandler, value);
      } while (System.Threading.Interlocked.CompareExchange(ref _rawDataGenerated, newHandler, oldHandler) != oldHandler);
    }
    remove
    {
      DataGeneratedEventHandler<object> oldHandler, newHandler;
      do
      {
        oldHandler = _rawDataGenerated;
        newHandler = (DataGeneratedEventHandler<object>)System.Delegate.Remove(oldHandler, value);
      } while (System.Threading.Interlocked.CompareExchange(ref _rawDataGenerated, newHandler, oldHandler) != oldHandler);
    }
  }

  /// <summary>
  /// Fire data generated
  /// </summary>
  protected void FireDataGenerated(TSensorData sensorData)
  {
    // Set before any handler runs, so handlers reading LastData see this reading.
    LastData = sensorData;
    // Raw handlers run before typed ones; the null-conditional reads each field once, so a
    // concurrent unsubscribe cannot null it between the check and the call.
    _rawDataGenerated?.Invoke(this, sensorData);
    _dataGenerated?.Invoke(this, sensorData);
  }

  /// <inheritdoc />
  public override void TriggerResetStoredDeviceData()
  {
    base.TriggerResetStoredDeviceData();
    // Cleared together with the base device data, so LastData becomes null for reference types.
    LastData = default;
  }
}

/// <summary>
/// Sensor base class with the plain <see cref="SensorConfig" />.
/// </summary>
public abstract class SensorBase<TSensorData> : SensorBase<SensorConfig, TSensorData>
{
  protected SensorBase(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container) { }
}

/// <inheritdoc />
public class SensorConfig : ISensorConfig
{
  /// <inheritdoc />
  public SensorLogLevel LogLevel { get; set; }
}
