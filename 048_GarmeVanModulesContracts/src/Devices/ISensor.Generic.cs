/*
 * Typed sensor contract that adds the last reading and a DataGenerated event over TSensorData.
 */
using JsonRPC;

namespace GarmeVan.Modules.Contracts.Devices
{
  [RPC(LifeTimeName = "garmeVan.io.devices.sensor")]
  public interface ISensor<TSensorData> : ISensor
  {
    #region Public Properties

    [RPC]
    TSensorData LastData { get; }

    #endregion Public Properties

    #region Public Events

    /// <summary>
    /// Raised with typed data, whereas ISensor.RawDataGenerated uses object.
    /// </summary>
    [RPC]
    event DataGeneratedEventHandler<TSensorData> DataGenerated;

    #endregion Public Events
  }
}
