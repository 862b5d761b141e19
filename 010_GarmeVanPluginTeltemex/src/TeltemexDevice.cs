/*
 * Base for devices reached through a Teltemex plugin's serial port: the constructor finds the
 * owning plugin, OnStart fixes the device address, and the Execute, ExecuteAsync and Listen
 * helpers send commands to that address or subscribe to its events. Address 0 marks a device that
 * is not started, so these helpers throw before OnStart and after OnStop. Event subscriptions are
 * kept in actionDisposables, which OnStop disposes and clears under the same lock that OnStart
 * uses.
 */
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Modules.Devices;
using GarmeVan.Plugin.Teltemex.DeviceCommandsSystem;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarmeVan.Plugin.Teltemex
{
	public abstract class TeltemexDevice<TConfig> : DeviceBase<TConfig>, ITeltemexDevice
		where TConfig : TeltemexDeviceConfiguration, new()
	{
		protected readonly Plugin owner;
		private string productCode;
		private string serialNumber;

		private readonly object syncRoot = new object();
		protected readonly List<IDisposable> actionDisposables = new List<IDisposable>();

		public TeltemexDevice(DeviceRegistrationData deviceRegistrationData, IContainer container)
			: base(deviceRegistrationData, container)
		{
			var pluginManager = container.Resolve<IPlugins>();

			// When no plugin matches the configured name, the first plugin registered under the
			// type "Teltemex" is used; First throws if there is none.
			owner = (Plugin)pluginManager.FindByName(DeviceConfig.PluginName) ?? (Plugin)pluginManager.FindByType("Teltemex").First();
			// Address specified within device config.
			if (DeviceConfig.Address.HasValue)
			{
				Address = DeviceConfig.Address.Value;
			}
		}

		public IPlugin Owner
		{
			get
			{
				return owner;
			}
		}

		public ushort Address { get; private set; }

		public byte ComPort
		{
			get
			{
				// 0 when the plugin has no serial port.
				return owner.TeltemexSerialPort?.Port ?? 0;
			}
		}

		public string ProductCode
		{
			get
			{
				// Read from the device on first access and then cached; the blocking call needs a
				// started device, and TrimEnd drops trailing whitespace from the reply.
				return productCode ?? (productCode = Execute(BaseCommands.GetProductCode).TrimEnd());
			}
		}

		public string SerialNumber
		{
			get
			{
				return serialNumber ?? (serialNumber = Execute(BaseCommands.GetSerialCode).TrimEnd());
			}
		}

		protected override void OnStart()
		{
			lock (syncRoot)
			{
				// Address specified within device config.
				if (DeviceConfig.Address.HasValue)
				{
					Address = DeviceConfig.Address.Value;
				}
				else
				{
					// Without a configured address, the plugin is asked to find one from the
					// device type and name.
					Address = owner.SearchAddressForDevice(Type, Name);
				}

				OnInitializeDevice(DeviceConfig);
			}
		}

		protected override void OnStop()
		{
			lock (syncRoot)
			{
				foreach (var disposable in actionDisposables)
				{
					disposable.Dispose();
				}

				actionDisposables.Clear();
				// Resetting to 0 makes later Execute and Listen calls throw until the device is
				// started again.
				Address = 0;
			}
		}

		protected Task<TResult> ExecuteAsync<TResult>(Command<TResult> command,
				IDictionary<string, object> parameters = null)
		{
			if (Address == 0)
			{
				throw new InvalidOperationException("Unable to send command when the device is no yet started.");
			}

			if (owner.Configuration.LogCommunication)
			{
				if (command.Name != null)
				{
					Logger.Debug($"'{Name}' command: {command.Name}", "Teltemex", LogType.Teltemex);
				}
			}

			var parameterDictionary = GetParameterDictionary(command, parameters);
			return owner.TeltemexSerialPort
					.ExecuteAsync(command, Address, parameterDictionary, owner.Configuration.AllowValueMapping);
		}

		protected Task<TResult> ExecuteAsync<TResult>(Command<TResult> command, params object[] parameters)
		{
			if (Address == 0)
			{
				throw new InvalidOperationException("Unable to send command when the device is no yet started.");
			}

			if (owner.Configuration.LogCommunication)
			{
				if (command.Name != null)
				{
					Logger.Debug($"'{Name}' command: {command.Name}", "Teltemex", LogType.Teltemex);
				}
			}

			var parameterDictionary = GetParameterDictionary(command, parameters);
			return owner.TeltemexSerialPort
					.ExecuteAsync(command, Address, parameterDictionary, owner.Configuration.AllowValueMapping);
		}

		protected TResult Execute<TResult>(Command<TResult> command,
				IDictionary<string, object> parameters = null)
		{
			// Blocks until the command completes; GetAwaiter().GetResult() rethrows the original
			// exception rather than an AggregateException.
			return ExecuteAsync(command, parameters).GetAwaiter().GetResult();
		}

		protected TResult Execute<TResult>(Command<TResult> command, params object[] parameters)
		{
			return ExecuteAsync(command, parameters).GetAwaiter().GetResult();
		}

		private static IDictionary<string, object> GetParameterDictionary<TResult>(Command<TResult> command, IDictionary<string, object> parameters)
		{
			// A null dictionary becomes an empty one, so the port always receives a dictionary.
			parameters = parameters ?? new Dictionary<string, object>();

			return parameters;
		}

		private static IDictionary<string, object> GetParameterDictionary<TResult>(Command<TResult> command, object[] parameters)
		{
			var parameterDictionary = new Dictionary<string, object>();

			if (command.Parameters != null)
			{
				var i = 0;
				// Values are matched to input parameters by position, and other parameter kinds
				// are skipped. For example, inputs "a" and "b" with values (5, 7) give {a: 5, b:
				// 7}. Fewer values than inputs throws, and extra values are ignored.
				var parameterNames = command.Parameters.OfType<InputParameter>().Select(p => p.Name);
				foreach (var parameterName in parameterNames)
				{
					parameterDictionary.Add(parameterName, parameters[i++]);
				}
			}

			return parameterDictionary;
		}

		protected IDisposable Listen<TResult>(Command<TResult> eventCommand, TeltemexDataGeneratedEventHandler<TResult> eventHandler)
		{
			void HandleEventDataGenerated(TResult data)
			{
				if (owner.Configuration.LogCommunication)
				{
					if (eventCommand.Name != null)
					{
						Logger.Debug($"'{Name}' event: {eventCommand.Name}", "Teltemex", LogType.Teltemex);
					}
				}

				eventHandler(data);
			}

			if (Address == 0)
			{
				throw new InvalidOperationException("Unable to listen for events when the device is no yet started.");
			}

			// The wrapper logs each event when communication logging is on, then calls the
			// caller's handler.
			var eventContext = new EventCommandContext<TResult>(Address, eventCommand, owner.TeltemexSerialPort, HandleEventDataGenerated);
			eventContext.Listen();
			// Registered so that OnStop disposes it; the returned disposable lets the caller end
			// the subscription earlier and also removes it from the list.
			actionDisposables.Add(eventContext);
			return new ActionDisposable(() =>
			{
				eventContext.Dispose();
				actionDisposables.Remove(eventContext);
			});
		}

		protected virtual void OnInitializeDevice(TConfig config)
		{
			// Do nothing in the base class.
		}

		protected class ActionDisposable : IDisposable
		{
			private readonly Action onDispose;

			public ActionDisposable(Action onDispose)
			{
				this.onDispose = onDispose;
			}

			public void Dispose()
			{
				// Runs the supplied action each time Dispose is called.
				onDispose();
			}
		}
	}

	public class TeltemexDeviceConfiguration
	{
		/// <summary>
		/// Fixed bus address; when null, OnStart looks the address up through the plugin.
		/// </summary>
		public ushort? Address;
		/// <summary>
		/// Name of the owning plugin; when no plugin has this name, the first "Teltemex" plugin is
		/// used.
		/// </summary>
		public string PluginName;
	}
}
