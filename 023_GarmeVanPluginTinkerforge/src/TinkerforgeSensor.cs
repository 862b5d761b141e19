/*
 * Adds a sensor layer over TinkerforgeDevice. Subclasses turn bricklet callbacks into TSensorData
 * values and pass each one to FireDataGenerated, which records it and raises the untyped and typed
 * events. Payloads may be partial: AirQuality sends a separate object for each measurement, with
 * only that field set.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using DryIoc;
using IContainer = DryIoc.IContainer;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge
{
    /// <inheritdoc />
    public class TinkerforgeSensorConfiguration : TinkerforgeDeviceConfiguration, ISensorConfig
    {
        /// <inheritdoc />
        public SensorLogLevel LogLevel { get; set; }
    }

    /// <inheritdoc cref="ISensor{TSensorData}" />
    public class TinkerforgeSensor<TConfig, TSensorData, TTinkerforgeDevice> : TinkerforgeDevice<TConfig, TTinkerforgeDevice>, ISensor<TSensorData>
        where TConfig : TinkerforgeSensorConfiguration, new() where TTinkerforgeDevice : Device
    {
        /// <inheritdoc />
        public TinkerforgeSensor(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
        }

        /// <inheritdoc />
        public ISensorConfig SensorConfig => DeviceConfig;

        /// <inheritdoc />
        public TSensorData LastData { get; private set; }

        /// <inheritdoc />
        public event DataGeneratedEventHandler<TSensorData> DataGenerated;

        /// <inheritdoc />
        public event DataGeneratedEventHandler<object> RawDataGenerated;

        /// <inheritdoc cref="DataGenerated" />
        protected void FireDataGenerated(TSensorData sensorData)
        {
            // Stored first so that handlers of either event read the new value from LastData.
            LastData = sensorData;
            // Untyped listeners are notified before typed ones, and an exception from a handler
            // stops the later event.
            RawDataGenerated?.Invoke(this, sensorData);
            DataGenerated?.Invoke(this, sensorData);
        }
    }

    /// <inheritdoc />
    public class TinkerforgeSensor<TSensorData, TTinkerforgeDevice> : TinkerforgeSensor<TinkerforgeSensorConfiguration, TSensorData, TTinkerforgeDevice>
        where TTinkerforgeDevice : Device
    {
        /// <inheritdoc />
        public TinkerforgeSensor(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
        }
    }
}
