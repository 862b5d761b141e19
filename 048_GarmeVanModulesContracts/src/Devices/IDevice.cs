/*
 * RPC contract for one device: constant identity and registration data, a State property with
 * StateChanged and Error events, and Task-based Ready, Start and Stop.
 */
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Devices
{
  [RPC(LifeTimeName = "garmeVan.io.devices.device")]
  public interface IDevice : IRPCLifeTimeAwareInstance
  {
    #region Public Properties

    [RPC(CacheType = CacheType.Constant)]
    string Name { get; }

    [RPC(CacheType = CacheType.Constant)]
    string Type { get; }

    [RPC(CacheType = CacheType.Constant)]
    DeviceRegistrationData DeviceRegistrationData { get; }


    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// These events are marked IsOneWay = false explicitly.
    /// </summary>
    [RPC(IsOneWay = false)]
    event DeviceStateEventHandler StateChanged;

    [RPC(IsOneWay = false)]
    event DeviceErrorEventHandler Error;

    [RPC(IsOneWay = false)]
    event ResetStoredDeviceDataEventHandler ResetStoredDeviceData;

    [RPC]
    DeviceState State { get; }

    [RPC]
    Task Ready();

    [RPC]
    Task Start();

    [RPC]
    Task Stop();


    /// <summary>
    /// The call side of the ResetStoredDeviceData event, whose handlers receive the device.
    /// </summary>
    [RPC]
    void TriggerResetStoredDeviceData();
    #endregion Public Methods
  }
}
