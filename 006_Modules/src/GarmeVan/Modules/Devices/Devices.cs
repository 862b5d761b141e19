/*
 * Keeps the list of registered devices and a catalogue of device classes that can be built. At
 * construction it scans its own assembly and a sibling folder of assemblies for concrete classes
 * that implement IDevice and carry DeviceAttribute, keyed by that attribute's type name.
 * Registration looks up the class and builds it through the DryIoc container with the registration
 * data injected. It then hooks the logging handlers, registers the device with the message
 * handler, raises Registered and starts each new device according to its start mode. Unregistering
 * and disposing undo these hooks; syncRoot guards the device list, and the type map and the
 * loaded-assembly set each lock themselves.
 */
using DryIoc;
using JsonRPC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Logger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Devices
{
	/// <summary>
	/// Manages the registered devices.
	/// </summary>
	public class Devices : IDevices, IDisposable
	{
		/// <summary>
		/// Used only by CreateDevice to build device instances.
		/// </summary>
		private readonly Container container;
		private readonly ILogger logger;
		private readonly IMessageHandler messageHandler;
		/// <summary>
		/// Guarded by syncRoot; callers only ever receive copies through All.
		/// </summary>
		private readonly List<IDevice> devices = new List<IDevice>();
		/// <summary>
		/// Paths already scanned, so each file is loaded once; guarded by locking the set itself.
		/// </summary>
		private readonly HashSet<string> loadedAssemblies = new HashSet<string>();
		/// <summary>
		/// Keys ignore case, so "Foo" and "foo" name the same device type; guarded by locking the
		/// dictionary itself.
		/// </summary>
		private readonly Dictionary<string, Type> deviceTypes = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
		private readonly object syncRoot = new object();

		public Devices(IMessageHandler messageHandler, ILogger logger, Container container)
		{
			this.messageHandler = messageHandler;
			this.container = container;
			this.logger = logger;
			// The logger is assigned before this call because assembly load failures are logged.
			LoadDeviceAssemblies();
		}

		public event DeviceRegisteredEventHandler Registered;

		public event DeviceUnregisteredEventHandler Unregistered;

		/// <summary>
		/// Gets all registered devices.
		/// </summary>
		public IDevice[] All
		{
			get
			{
				lock (syncRoot)
				{
					// A copy, so callers can iterate without the lock and are unaffected by later
					// changes.
					return devices.ToArray();
				}
			}
		}

		/// <summary>
		/// Gets the identificators of the devices on the COM ports.
		/// </summary>
		public DeviceIdentificator[] ComPortInfos
		{
			get
			{
				// Each COM port can yield several identificators, or none; they are flattened into
				// one array.
				return DeviceHelper.GetComPorts().SelectMany(DeviceHelper.GetDeviceIdentificators).ToArray();
			}
		}

		/// <summary>
		/// Gets the identificators of the connected keyboards.
		/// </summary>
		public KeyboardDeviceIdentificator[] KeyboardInfos
		{
			get
			{
				string vendorId = null;
				string productId = null;
				var keyboards = new List<KeyboardDeviceIdentificator>();
				using (var searcher = new ManagementObjectSearcher(StringResolver.GetString(-1889619091)))
				using (ManagementObjectCollection collection = searcher.Get())
				{
					// An exception during enumeration ends the scan but keeps the keyboards
					// collected so far.
					try
					{
						foreach (ManagementBaseObject keyboard in collection)
						{
							string deviceId = (string)keyboard.GetPropertyValue(StringResolver.GetString(-1889619116));
							// Entries without a device id are skipped, and a missing description
							// becomes an empty string.
							if (string.IsNullOrEmpty(deviceId))
								continue;

							string description = (string)keyboard.GetPropertyValue(StringResolver.GetString(-1889619401)) ?? string.Empty;
							// Only entries whose device id yields both a vendor id and a product
							// id are listed.
							if (DeviceHelper.TryExtractVendorAndProductId(deviceId, out vendorId, out productId))
								keyboards.Add(new KeyboardDeviceIdentificator(description, vendorId, productId));
						}
					}
					catch
					{
					}
				}
				return keyboards.ToArray();
			}
		}

		/// <summary>
		/// Gets the names of the known device types.
		/// </summary>
		public string[] DeviceTypes
		{
			get
			{
				lock (deviceTypes)
				{
					return deviceTypes.Keys.ToArray();
				}
			}
		}

		public void ResetStoredDeviceData()
		{
			// All takes syncRoot again; Monitor locks are re-entrant, so the nested lock on the
			// same thread does not block.
			lock (syncRoot)
			{
				foreach (IDevice device in All)
					device.TriggerResetStoredDeviceData();
			}
		}

		public IDevice FindByName(string name)
		{
			// Names are compared ordinally and case-sensitively, unlike the type lookup in
			// deviceTypes.
			return All.FirstOrDefault(device => device.Name == name);
		}

		public IDevice[] FindByType(string type)
		{
			// This comparison is case-sensitive, whereas deviceTypes lookups ignore case.
			return All.Where(device => device.Type == type).ToArray();
		}

		public IDevice RegisterDevice(DeviceRegistrationData deviceRegistrationData, bool throwWhenDeviceExists = true)
		{
			// This is a one-element batch, so First returns either the new device or the existing
			// device of that name.
			return RegisterDevices(new[] { deviceRegistrationData }, throwWhenDeviceExists).First();
		}

		public async Task<IDevice> RegisterDeviceAsync(DeviceRegistrationData deviceRegistrationData, bool throwWhenDeviceExists = true)
		{
			IDevice[] registered = await RegisterDevicesAsync(new[] { deviceRegistrationData }, throwWhenDeviceExists).ConfigureAwait(false);
			return registered.First();
		}

		public IDevice[] RegisterDevices(DeviceRegistrationData[] deviceRegistrationData, bool throwWhenDeviceExists = true)
		{
			// Blocks until registration and any awaited starts finish, so AutomaticAndFailOnError
			// start failures are thrown here.
			return RegisterDevicesAsync(deviceRegistrationData, throwWhenDeviceExists).GetAwaiter().GetResult();
		}

		public async Task<IDevice[]> RegisterDevicesAsync(DeviceRegistrationData[] deviceRegistrationData, bool throwWhenDeviceExists = true)
		{
			if (deviceRegistrationData == null)
				throw new ArgumentNullException(StringResolver.GetString(-1889619192));

			var newDevices = new List<IDevice>();
			var allDevices = new List<IDevice>();
			// If an entry throws (null data, duplicate name while throwWhenDeviceExists is set, or
			// unknown type), the entries before it stay registered but no device of the batch is
			// started.
			await Task.Run(() =>
			{
				lock (syncRoot)
				{
					foreach (DeviceRegistrationData registrationData in deviceRegistrationData)
					{
						bool isNew;
						IDevice device = AddDevice(registrationData, throwWhenDeviceExists, out isNew);
						allDevices.Add(device);
						// An existing device that is reused goes into the result but is not
						// started again; for example, the batch [A, A] with throwWhenDeviceExists
						// false returns A twice and starts it once.
						if (isNew)
							newDevices.Add(device);
					}
				}
			}).ConfigureAwait(false);

			// Starts run outside the lock, so a slow start does not hold up other registrations.
			var startTasks = new List<Task>();
			foreach (IDevice device in newDevices)
				startTasks.Add(StartDevice(device));

			// Only AutomaticAndFailOnError tasks can fault here; the fault is rethrown, but the
			// devices stay registered.
			await Task.WhenAll(startTasks).ConfigureAwait(false);
			return allDevices.ToArray();
		}

		public void UnregisterDevice(IDevice device)
		{
			if (device == null)
				throw new ArgumentNullException(StringResolver.GetString(-1889619899));

			lock (syncRoot)
			{
				// A device that is unknown or already removed is ignored.
				if (!devices.Remove(device))
					return;

				ISensor sensor = device as ISensor;
				// Mirrors the subscription made in AddDevice.
				if (sensor != null && sensor.SensorConfig.LogLevel != SensorLogLevel.None)
					sensor.RawDataGenerated -= OnRawDataGenerated;

				// Here the device is disposed before Unregistered listeners are told.
				device.Dispose();
				Unregistered?.Invoke(device, device.Name, device.Type);
				messageHandler.UnregisterInstance(device);
				logger.Debug(StringResolver.GetString(-1889619274) + device.Name + StringResolver.GetString(-1889619029) + device.Type + StringResolver.GetString(-1889619880));
			}
		}

		public void LoadDeviceAssembly(string filePath)
		{
			lock (loadedAssemblies)
			{
				if (loadedAssemblies.Contains(filePath))
					return;

				Assembly assembly = Assembly.LoadFile(filePath);
				loadedAssemblies.Add(filePath);
				RegisterDeviceTypes(assembly);
			}
		}

		public void Dispose()
		{
			lock (syncRoot)
			{
				// The list is copied and then cleared, so it is already empty while the
				// Unregistered handlers run.
				IDevice[] registered = devices.ToArray();
				devices.Clear();
				foreach (IDevice device in registered)
				{
					ISensor sensor = device as ISensor;
					if (sensor != null && sensor.SensorConfig.LogLevel != SensorLogLevel.None)
						sensor.RawDataGenerated -= OnRawDataGenerated;

					// Unlike UnregisterDevice, listeners are notified and the message handler is
					// cleared before the device is disposed.
					Unregistered?.Invoke(device, device.Name, device.Type);
					messageHandler.UnregisterInstance(device);
					device?.Dispose();
				}
			}
		}

		private Task StartDevice(IDevice device)
		{
			// Manual devices stay registered but are left for the caller to start.
			if (device.DeviceRegistrationData.StartMode == DeviceStartMode.Manual)
			{
				logger.Debug(StringResolver.GetString(-1889619274) + device.Name + StringResolver.GetString(-1889619029) + device.Type + StringResolver.GetString(-1889619011));
				return Task.CompletedTask;
			}

			logger.Debug(StringResolver.GetString(-1889619274) + device.Name + StringResolver.GetString(-1889619029) + device.Type + StringResolver.GetString(-1889618973));
			// Start runs in both automatic modes, but only AutomaticAndFailOnError hands back its
			// task; the other mode returns a completed task, so its failures never reach
			// RegisterDevicesAsync.
			Task startTask = device.Start();
			if (device.DeviceRegistrationData.StartMode != DeviceStartMode.AutomaticAndFailOnError)
				return Task.CompletedTask;

			return startTask;
		}

		private IDevice AddDevice(DeviceRegistrationData deviceRegistrationData, bool throwWhenDeviceExists, out bool isNew)
		{
			isNew = false;
			if (deviceRegistrationData == null)
				throw new ArgumentNullException(StringResolver.GetString(-1889619928));

			// Within a batch, the list already holds earlier entries, so a repeated name in the
			// same batch counts as existing.
			IDevice existing = devices.FirstOrDefault(device => device.Name == deviceRegistrationData.Name);
			if (existing != null)
			{
				if (throwWhenDeviceExists)
					throw new InvalidOperationException(StringResolver.GetString(-1889619933) + deviceRegistrationData.Name + StringResolver.GetString(-1889619029) + deviceRegistrationData.Type + StringResolver.GetString(-1889619966));

				return existing;
			}

			// Throws for an unknown type before any handler is attached or anything is registered.
			IDevice newDevice = CreateDevice(deviceRegistrationData);
			ISensor sensor = newDevice as ISensor;
			if (sensor != null && sensor.SensorConfig.LogLevel != SensorLogLevel.None)
				sensor.RawDataGenerated += OnRawDataGenerated;

			if (deviceRegistrationData.LogErrors)
				newDevice.Error += OnDeviceError;

			// The device is registered with the message handler before it joins the list and
			// before Registered is raised.
			messageHandler.RegisterInstance(newDevice);
			devices.Add(newDevice);
			Registered?.Invoke(newDevice, newDevice.Name, newDevice.Type);
			isNew = true;
			return newDevice;
		}

		private void OnDeviceError(IDevice device, Exception exception)
		{
			logger.Error(string.Concat(
				StringResolver.GetString(-1889619274),
				device.Name,
				StringResolver.GetString(-1889619029),
				device.Type,
				StringResolver.GetString(-1889619871),
				exception.Message));
		}

		private void OnRawDataGenerated(ISensor sensor, object data)
		{
			// The level is read on every event, not only when the handler was subscribed.
			switch (sensor.SensorConfig.LogLevel)
			{
				case SensorLogLevel.None:
					return;

				case SensorLogLevel.DataGenerated:
					logger.Verbose(StringResolver.GetString(-1889619274) + ((IDevice)sensor).Name + StringResolver.GetString(-1889619029) + ((IDevice)sensor).Type + StringResolver.GetString(-1889619840));
					return;

				case SensorLogLevel.DataGeneratedDetails:
					string text = StringResolver.GetString(-1889607843);
					if (data != null)
					{
						// A JToken is used as it is; any other object is serialized with the
						// default serializer.
						JToken token = data as JToken ?? JToken.FromObject(data, JsonSerializerHelper.DefaultSerializer);
						text = token.ToString(Formatting.Indented);
						// For example, a 250-character indented text keeps its first 200
						// characters and gets the marker appended.
						if (text.Length > 200)
							text = text.Substring(0, 200) + StringResolver.GetString(-1889604695);

						text = StringResolver.GetString(-1889602546) + text + StringResolver.GetString(-1889602546);
					}
					logger.Verbose(StringResolver.GetString(-1889619274) + ((IDevice)sensor).Name + StringResolver.GetString(-1889619029) + ((IDevice)sensor).Type + StringResolver.GetString(-1889619777) + text);
					return;

				default:
					// Any LogLevel value outside the three cases throws.
					throw new ArgumentOutOfRangeException();
			}
		}

		private void LoadDeviceAssemblies()
		{
			Assembly assembly = Assembly.GetExecutingAssembly();
			// The own assembly is recorded by location, so a folder file with that same path is
			// skipped.
			loadedAssemblies.Add(assembly.Location);
			RegisterDeviceTypes(assembly);

			string directory = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringResolver.GetString(-1889619736));
			if (!Directory.Exists(directory))
				return;

			// Each file loads independently; a failure is logged and the next file is tried.
			foreach (string file in Directory.GetFiles(directory, StringResolver.GetString(-1889619714)))
			{
				try
				{
					LoadDeviceAssembly(file);
				}
				catch (Exception exception)
				{
					logger.Error("Could not load device assembly " + file + ": " + exception.Message);
				}
			}
		}

		private void RegisterDeviceTypes(Assembly assembly)
		{
			// When called from LoadDeviceAssembly, the loadedAssemblies lock is already held, so
			// the lock order is loadedAssemblies first, then deviceTypes.
			lock (deviceTypes)
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException exception)
				{
					// types whose base lives in an assembly the host lacks (WPF under Mono) are no devices
					types = exception.Types.Where(type => type != null).ToArray();
				}

				foreach (Type type in types)
				{
					// devices first: under Mono the attributes of WPF types cannot be read
					if (!type.GetInterfaces().Any(implemented => implemented == typeof(IDevice)) || type.IsAbstract || !type.IsClass)
						continue;

					// Classes without the attribute are ignored. A second class with the same type
					// name, compared without case, makes Add throw and stops the scan of that
					// assembly; for folder files, LoadDeviceAssemblies logs the error.
					DeviceAttribute attribute = type.GetCustomAttribute<DeviceAttribute>();
					if (attribute != null)
						deviceTypes.Add(attribute.DeviceType, type);
				}
			}
		}

		private IDevice CreateDevice(DeviceRegistrationData deviceRegistrationData)
		{
			Type type;
			lock (deviceTypes)
			{
				if (!deviceTypes.TryGetValue(deviceRegistrationData.Type, out type))
					throw new InvalidOperationException(StringResolver.GetString(-1889619274) + deviceRegistrationData.Name + StringResolver.GetString(-1889619726) + deviceRegistrationData.Type + StringResolver.GetString(-1889619656));
			}

			// The container builds the class, supplies this registration data for any
			// DeviceRegistrationData constructor parameter and resolves the other parameters from
			// its registrations.
			return (IDevice)container.New(
				type,
				Made.Of((FactoryMethodSelector)null, Parameters.Of.Type<DeviceRegistrationData>(request => deviceRegistrationData)),
				RegistrySharing.CloneButKeepCache);
		}
	}
}
