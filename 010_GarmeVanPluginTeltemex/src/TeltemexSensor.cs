/*
 * Adds sensor behaviour on top of TeltemexDevice. Listen turns each event result into sensor data
 * with the given function. FireDataGenerated then stores that data as LastData and raises
 * RawDataGenerated before DataGenerated. Subscriptions still go through the base Listen, so the
 * device must be started, and OnStop ends them.
 */
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Plugin.Teltemex.Devices;
using System;

namespace GarmeVan.Plugin.Teltemex
{
	public abstract class TeltemexSensor<TConfig, TSensorData> : TeltemexDevice<TConfig>, ISensor<TSensorData>
		where TConfig : TeltemexSensorConfiguration, new()
	{
		public TeltemexSensor(DeviceRegistrationData deviceRegistrationData, IContainer container)
			: base(deviceRegistrationData, container)
		{
		}

		public ISensorConfig SensorConfig
		{
			get
			{
				return DeviceConfig;
			}
		}

		public TSensorData LastData { get; private set; }

		public event DataGeneratedEventHandler<TSensorData> DataGenerated;
		public event DataGeneratedEventHandler<object> RawDataGenerated;

		protected void FireDataGenerated(TSensorData sensorData)
		{
			LastData = sensorData;
			RawDataGenerated?.Invoke(this, sensorData);
			DataGenerated?.Invoke(this, sensorData);
		}

		protected IDisposable Listen<TResult>(DeviceCommandsSystem.Command<TResult> eventCommand,
				Func<TResult, TSensorData> resultToSensorData)
		{
			void HandleEventReceived(TResult result)
			{
				var sensorData = resultToSensorData(result);
				FireDataGenerated(sensorData);
			}

			// The cast makes the call bind to the base TeltemexDevice.Listen overload.
			return Listen(eventCommand, (TeltemexDataGeneratedEventHandler<TResult>)HandleEventReceived);
		}
	}
}
