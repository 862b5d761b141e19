/*
 * Base class that binds a configured device to one physical Tinkerforge bricklet. On start it
 * fetches the IPConnection from the registered Tinkerforge plugin and picks a UID: by explicit
 * configuration, by position, or by device type, among devices not held by other Tinkerforge
 * devices. It then constructs the bricklet class with that UID; on stop it drops the bricklet.
 * Subclasses attach bricklet callbacks after calling base.OnStart and detach them before
 * base.OnStop.
 */
using System;
using System.Linq;
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Modules.Devices;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge
{
    public class TinkerforgeDevice<TConfig, TTinkerforgeDevice> : DeviceBase<TConfig>, ITinkerforgeDevice
        where TConfig : TinkerforgeDeviceConfiguration, new() where TTinkerforgeDevice : Device
    {
        /// <summary>
        /// Static, so it is shared by all instances of the same constructed generic type; it guards
        /// the plugin lookup.
        /// </summary>
        private static readonly object globalSyncRoot = new object();

        private readonly IPlugins plugins;

        private readonly IDevices devices;

        /// <summary>
        /// Serializes start and stop on this instance, so bricklet is never assigned and cleared at
        /// the same time.
        /// </summary>
        private readonly object syncRoot = new object();

        public TinkerforgeDevice(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container)
        {
            plugins = container.Resolve<IPlugins>();
            devices = container.Resolve<IDevices>();
        }

        protected TTinkerforgeDevice bricklet { get; private set; }

        protected override void OnStart()
        {
            lock (syncRoot)
            {
                CreateBricklet(this.plugins, this.devices);
            }
        }

        protected override void OnStop()
        {
            lock (syncRoot)
            {
                // Uid keeps its last value after stop, so other devices still treat it as
                // occupied.
                bricklet = null;
            }
        }

        /// <inheritdoc />
        public string Uid { get; private set; }

        /// <inheritdoc />
        public DeviceIndentity Identity
        {
            get
            {
                var identity = new DeviceIndentity();
                // Queries the bricklet live, so it needs a started device: after OnStop, bricklet
                // is null.
                bricklet.GetIdentity(out identity.Uid, out identity.ConnectedUid, out identity.Position, out identity.HardwareVersion, out identity.FirmwareVersion, out var deviceType);
                identity.DeviceType = (DeviceType)deviceType;
                return identity;
            }
        }

        private void CreateBricklet(IPlugins plugins, IDevices devices)
        {
            IPConnection ipConnection;
            Plugin plugin;
            lock (globalSyncRoot)
            {
                // First throws if no Tinkerforge plugin is registered, and the cast to the
                // concrete Plugin gives access to IPConnection and EnumeratedDevices.
                plugin = (Plugin)plugins.FindByType("Tinkerforge").First();
                ipConnection = plugin.IPConnection;
            }

            Uid = FindDeviceUid(plugin, devices);
            // Tinkerforge bricklet classes take (uid, ipConnection) in their constructor, which
            // this reflective call matches.
            bricklet = (TTinkerforgeDevice)Activator.CreateInstance(typeof(TTinkerforgeDevice), Uid, ipConnection);
        }

        private string FindDeviceUid(Plugin plugin, IDevices devices)
        {
            // Excludes itself so that a restart can reclaim its own earlier Uid.
            var occupiedUids = devices.All.OfType<ITinkerforgeDevice>().Where(d => !ReferenceEquals(d, this)).Select(d => d.Uid).ToArray();
            if (!string.IsNullOrEmpty(DeviceConfig.Uid))
            {
                if (occupiedUids.Contains(DeviceConfig.Uid))
                {
                    throw new InvalidOperationException($"A Tinkerforge device with the uid '{DeviceConfig.Uid}' for '{Name}' was already registered.");
                }

                return DeviceConfig.Uid;
            }

            var availableDevices = plugin.EnumeratedDevices.Where(i => !occupiedUids.Contains(i.Uid));
            // A char of '\0' means no position was configured.
            if (DeviceConfig.Position != default(char))
            {
                var uid = availableDevices.FirstOrDefault(identity => identity.Position == DeviceConfig.Position)?.Uid;
                if (uid == null)
                {
                    throw new InvalidOperationException($"Unable to find available Tinkerforge device at position '{DeviceConfig.Position}' for '{Name}'. Either the device does not exist or no unused device slot for the specified position has been found.");
                }

                return uid;
            }

            var deviceType = DeviceTypeHelper.GetDeviceType<TTinkerforgeDevice>();
            // Enumerated devices are sorted by Position, so the lowest free position wins: with
            // two matching bricklets at 'a' and 'c', the first device started takes 'a' and the
            // next, seeing 'a' occupied, takes 'c'.
            var foundUid = availableDevices.FirstOrDefault(identity => identity.DeviceType == deviceType)?.Uid;
            if (foundUid == null)
            {
                throw new InvalidOperationException($"Unable to find available Tinkerforge device '{deviceType}' for '{Name}'. Either the device does not exist or no unused device slot for the specified type has been found.");
            }

            return foundUid;
        }
    }

    /// <summary>
    /// Shorthand that fixes the configuration type to TinkerforgeDeviceConfiguration.
    /// </summary>
    public class TinkerforgeDevice<TTinkerforgeDevice> : TinkerforgeDevice<TinkerforgeDeviceConfiguration, TTinkerforgeDevice>
        where TTinkerforgeDevice : Device
    {
        public TinkerforgeDevice(DeviceRegistrationData deviceRegistrationData, IContainer container) : base(deviceRegistrationData, container)
        {
        }
    }
}
