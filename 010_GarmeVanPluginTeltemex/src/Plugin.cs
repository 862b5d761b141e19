/*
 * Hosts the serial-bus plugin. A static constructor scans this assembly for device classes and
 * builds a table from product-code patterns to device types. Initialize reads the plugin
 * configuration and blocks until a compatible serial port is found. The RPC methods then probe bus
 * addresses for product codes to detect, register or place devices. Every probe goes through
 * GetDeviceTypeAtAddress, which asks the device at an address for its product code and looks it up
 * in the table. The port found at startup is shared by all probes and disposed with the plugin.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Plugin.Teltemex.Attributes;
using GarmeVan.Plugin.Teltemex.Devices;
using GarmeVan.Plugin.Teltemex.Devices.Commands;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Plugin.Teltemex
{
	[Obfuscation(ApplyToMembers = true, Exclude = true, Feature = "renaming")]
	public class Plugin : IPlugin<TeltemexPluginConfig>, IRPCInstance
	{
		/// <summary>
		/// Pairs one product-code pattern with the device attribute of the class that declared it;
		/// a class with several pattern attributes yields one entry per pattern.
		/// </summary>
		internal class ProductCodeToDeviceType
		{
			
			public TeltemexProductCodeAttribute TeltemexProductCodeAttribute;

			
			public TeltemexDeviceAttribute TeltemexDeviceAttribute;

			public bool IsMatch(string productCode)
			{
				return this.TeltemexProductCodeAttribute.IsMatch(productCode);
			}
		}

		
		/// <summary>
		/// Filled once by the static constructor in the order reflection returns types and
		/// attributes. Lookups take the first matching entry, so overlapping patterns resolve by
		/// that order.
		/// </summary>
		private static readonly List<Plugin.ProductCodeToDeviceType> ProductCodeToDeviceTypes;

		
		private readonly IDevices devices;

		
		private readonly ILogger logger;

		
		public TeltemexSerialPort TeltemexSerialPort { get; private set; }

		
		public PluginManifest Manifest { get; private set; }

		
		public PluginConfig PluginConfiguration { get; private set; }

		
		public TeltemexPluginConfig Configuration { get; private set; }

		
		/// <summary>
		/// A new settings object is built on every read: 115200 baud, 8 data bits, no parity, one
		/// stop bit, ASCII, CRLF line ending and RTS on. Port, product and vendor IDs come from
		/// Configuration, which must already be set.
		/// </summary>
		private SerialPortFinder.SerialPortConfig SerialPortConfig
		{
			get
			{
				return new SerialPortFinder.SerialPortConfig
				{
					BaudRate = 115200,
					Parity = Parity.None,
					DataBits = 8,
					StopBits = StopBits.One,
					NewLine = "\r\n",
					Encoding = "ASCII",
					Handshake = Handshake.None,
					RtsEnable = true,
					ComPort = this.Configuration.ComPort,
					ProductId = this.Configuration.ProductId,
					VendorId = this.Configuration.VendorId
				};
			}
		}

		
		static Plugin()
		{
			Plugin.ProductCodeToDeviceTypes = new List<Plugin.ProductCodeToDeviceType>();
			foreach (Type type in Assembly.GetExecutingAssembly().GetTypes())
			{
				TeltemexDeviceAttribute customAttribute = type.GetCustomAttribute<TeltemexDeviceAttribute>();
				if (customAttribute != null)
				{
					IEnumerable<TeltemexProductCodeAttribute> customAttributes = type.GetCustomAttributes<TeltemexProductCodeAttribute>();
					Plugin.ProductCodeToDeviceTypes.AddRange(customAttributes.Select((TeltemexProductCodeAttribute pc) => new Plugin.ProductCodeToDeviceType
					{
						TeltemexProductCodeAttribute = pc,
						TeltemexDeviceAttribute = customAttribute
					}));
				}
			}
		}

		
		public Plugin(ILogger logger, IDevices devices)
		{
			this.logger = logger;
			this.devices = devices;
			// This assembly's device classes are handed to the device registry at construction,
			// before Initialize runs.
			devices.LoadDeviceAssembly(Assembly.GetExecutingAssembly().Location);
		}

		
		public void Initialize(PluginConfig configuration, PluginManifest manifest)
		{
			this.PluginConfiguration = configuration;
			this.Manifest = manifest;
			// Configuration may arrive as JSON to deserialize or as an already typed object;
			// anything else, null included, falls back to a default TeltemexPluginConfig.
			JToken jtoken = this.PluginConfiguration.Configuration as JToken;
			if (jtoken != null)
			{
				this.Configuration = jtoken.ToObject<TeltemexPluginConfig>();
			}
			else
			{
				TeltemexPluginConfig teltemexPluginConfig = this.PluginConfiguration.Configuration as TeltemexPluginConfig;
				if (teltemexPluginConfig != null)
				{
					this.Configuration = teltemexPluginConfig;
				}
				else
				{
					this.Configuration = new TeltemexPluginConfig();
				}
			}
			// Blocks the caller until the port search completes; an exception from
			// CreateSerialPort, such as no port found, propagates out of Initialize.
			this.CreateSerialPort().GetAwaiter().GetResult();
		}

		
		public void Dispose()
		{
			this.TeltemexSerialPort?.Dispose();
		}

		
		private async Task CreateSerialPort()
		{
			// Each candidate port is wrapped and checked. Any exception during the check counts as
			// incompatible, and a rejected candidate is disposed before null is returned to the
			// finder.
			this.TeltemexSerialPort = await new FunctionalSerialPortFinder<TeltemexSerialPort>(async delegate(SerialPort serialPortToCheck, byte comPort)
			{
				TeltemexSerialPort candidatePort = new TeltemexSerialPort(serialPortToCheck, this, this.logger);
				try
				{
					if (await candidatePort.IsSerialPortCompatibleAsync().ConfigureAwait(false))
					{
						return candidatePort;
					}
				}
				catch
				{
				}
				candidatePort.Dispose();
				return null;
			}).FindAsync(this.SerialPortConfig).ConfigureAwait(false);
			if (this.TeltemexSerialPort == null)
			{
				throw new InvalidOperationException("Unable to find an unused COM port for plugin '" + this.PluginConfiguration.Name + "' (" + this.PluginConfiguration.Type + "). Either no port is available or all ports are in use.");
			}
			// The number is used only in log messages and is taken by stripping COM from the port
			// name; e.g. COM7 gives 7, while a name that does not parse as a byte gives 0.
			byte portNumber = byte.TryParse(this.TeltemexSerialPort.PortName.Replace("COM", string.Empty), out byte port) ? port : (byte)0;
			// The warning is logged only when neither a COM port nor a vendor or product ID was
			// configured, that is, when the port was picked automatically.
			if (!this.Configuration.ComPort.HasValue && string.IsNullOrEmpty(this.Configuration.VendorId) && string.IsNullOrEmpty(this.Configuration.ProductId))
			{
				this.logger.Warn(string.Format("Plugin '{0}' ({1}) will use the automatically detected COM port {2} on this system, because no explicit COM port was configured.", this.PluginConfiguration.Name, this.PluginConfiguration.Type, portNumber), null, LogType.UserActivity, null);
				return;
			}
			this.logger.Info(string.Format("Plugin '{0}' ({1}) will use COM port {2}.", this.PluginConfiguration.Name, this.PluginConfiguration.Type, portNumber), null, LogType.UserActivity, null);
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public IDevice[] AllDevices
		{
			get
			{
				// Returns only devices whose Owner is this plugin instance; the second Select just
				// passes each device through.
				return (from d in this.devices.All.OfType<ITeltemexDevice>()
				where d.Owner == this
				select d).Select((ITeltemexDevice d) => d).ToArray<IDevice>();
			}
		}

		
		[RPC(null, CacheType.Disabled, false, false)]
		public Task<IDevice[]> AutoDetectDevicesAsync(ushort startAddress = 1, ushort endAddress = 32, bool failOnFirstEmptyAddress = true)
		{
			this.logger.Info(string.Format("Detecting devices from address {0} to {1} on {2}.", startAddress, endAddress, this.TeltemexSerialPort.PortName), "Teltemex", LogType.UserActivity, null);
			return Task.Run<IDevice[]>(async delegate()
			{
				ITeltemexDevice[] alreadyRegisteredDevices = this.devices.All.OfType<ITeltemexDevice>().ToArray<ITeltemexDevice>();
				// Addresses run inclusively from start to end and skip any address held by an
				// already registered device of this kind, whichever plugin owns it. E.g. 1 to 32
				// with address 3 taken probes 31 addresses, and an end below the start probes
				// none.
				IEnumerable<ushort> addresses = from a in Enumerable.Range(startAddress, Math.Max(0, endAddress - startAddress + 1)).Select((int a) => (ushort)a)
				where alreadyRegisteredDevices.All((ITeltemexDevice r) => r.Address != a)
				select a;
				List<DeviceRegistrationData> deviceRegistrationConfigs = new List<DeviceRegistrationData>();
				foreach (ushort address in addresses)
				{
					// A null type means the request failed or the product code is unknown. When
					// failOnFirstEmptyAddress is set the scan stops there; otherwise it moves on
					// to the next address.
					string deviceType = await this.GetDeviceTypeAtAddress(address, true).ConfigureAwait(false);
					if (deviceType == null)
					{
						if (!failOnFirstEmptyAddress)
						{
							continue;
						}
						break;
					}
					TeltemexDeviceConfiguration teltemexDeviceConfiguration = new TeltemexDeviceConfiguration
					{
						Address = new ushort?(address),
						PluginName = this.PluginConfiguration.Name
					};
					// Names combine port and address, e.g. Teltemex.COM3@5.
					string name = string.Format("Teltemex.{0}@{1}", this.TeltemexSerialPort.PortName, address);
					deviceRegistrationConfigs.Add(new DeviceRegistrationData
					{
						Type = deviceType,
						Name = name,
						Config = JObject.FromObject(teltemexDeviceConfiguration, JsonSerializerHelper.DefaultSerializer)
					});
					this.logger.Info(string.Format("Detected device '{0}' ({1}) on address {2} on {3}.", new object[]
					{
						name,
						deviceType.Replace("Teltemex.", string.Empty),
						address,
						this.TeltemexSerialPort.PortName
					}), "Teltemex", LogType.UserActivity, null);
				}
				this.logger.Info(string.Format("Detected {0} devices.", deviceRegistrationConfigs.Count), "Teltemex", LogType.UserActivity, null);
				// All detected devices are registered in one call after the scan has finished.
				return this.devices.RegisterDevices(deviceRegistrationConfigs.ToArray(), true);
			});
		}

		
		internal ushort SearchAddressForDevice(string deviceType, string deviceName)
		{
			// Skips the addresses of this plugin's own devices, then blocks until the search over
			// addresses 1 to 32 returns. The result is the first address answering with the
			// requested device type.
			ushort[] usedAddresses = this.AllDevices.OfType<ITeltemexDevice>().Select((ITeltemexDevice d) => d.Address).ToArray<ushort>();
			ushort? unusedDeviceAddress = this.FindUnusedDeviceAddressAsync(deviceType, 1, 32, true, usedAddresses).GetAwaiter().GetResult();
			if (unusedDeviceAddress == null)
			{
				throw new InvalidOperationException("No free address for device '" + deviceName + "' (" + deviceType + ") found on " + this.TeltemexSerialPort.PortName + ".");
			}
			this.logger.Verbose(string.Format("Found address {0} for device '{1}' ({2}) on {3}.", new object[]
			{
				unusedDeviceAddress.Value,
				deviceName,
				deviceType,
				this.TeltemexSerialPort.PortName
			}), "Teltemex", LogType.UserActivity, null);
			return unusedDeviceAddress.Value;
		}

		
		private Task<ushort?> FindUnusedDeviceAddressAsync(string deviceType, ushort startAddress, ushort endAddress, bool failOnFirstEmptyAddress, ushort[] excludedDevices)
		{
			return Task.Run<ushort?>(async delegate()
			{
				ushort? result = null;
				// Returns the first non-excluded address, in ascending order, whose reported
				// device type equals deviceType, or null if none does.
				foreach (ushort address in from a in Enumerable.Range(startAddress, Math.Max(0, endAddress - startAddress + 1)).Select((int a) => (ushort)a)
				where !excludedDevices.Contains(a)
				select a)
				{
					try
					{
						if (await this.GetDeviceTypeAtAddress(address, false).ConfigureAwait(false) != deviceType)
						{
							continue;
						}
						result = new ushort?(address);
						break;
					}
					catch
					{
						if (failOnFirstEmptyAddress)
						{
							break;
						}
					}
				}
				return result;
			});
		}

		
		private Task<string> GetDeviceTypeAtAddress(ushort address, bool allowLogErrors)
		{
			// Sends the product-code request to the given address; a faulted request maps to null,
			// and a reply has trailing whitespace trimmed before lookup. An unknown code also
			// yields null and is logged as an error only when allowLogErrors is set.
			return this.TeltemexSerialPort.ExecuteAsync<string>(BaseCommands.GetProductCode, address, null, false).ContinueWith<string>(delegate(Task<string> t)
			{
				if (t.IsFaulted)
				{
					return null;
				}
				string productCode = t.GetAwaiter().GetResult().TrimEnd();
				string result;
				if (!this.TryGetDeviceTypeFromProductCode(productCode, out result))
				{
					if (allowLogErrors)
					{
						this.logger.Error(string.Format("Unsupported product code '{0}' at address {1} on {2}.", productCode, address, this.TeltemexSerialPort.PortName), "Teltemex", LogType.UserActivity, null);
					}
				}
				return result;
			});
		}

		
		private bool TryGetDeviceTypeFromProductCode(string productCode, out string deviceType)
		{
			deviceType = null;
			// Takes the first table entry whose pattern matches; when none matches, deviceType
			// stays null and false is returned.
			Plugin.ProductCodeToDeviceType productCodeToDeviceType = Plugin.ProductCodeToDeviceTypes.FirstOrDefault((Plugin.ProductCodeToDeviceType p) => p.IsMatch(productCode));
			if (productCodeToDeviceType == null)
			{
				return false;
			}
			deviceType = productCodeToDeviceType.TeltemexDeviceAttribute.DeviceType;
			return true;
		}
	}
}
