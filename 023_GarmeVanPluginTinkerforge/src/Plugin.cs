/*
 * Tinkerforge plugin that opens one IPConnection during Initialize and shares it with the device
 * classes, together with the list of enumerated devices. Initialize resolves the configuration.
 * Connect then blocks until the Connected handler has authenticated and enumerated, so
 * EnumeratedDevices is filled before Initialize returns. Dispose disconnects and drops the
 * connection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using JsonRPC;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Plugins;
using Tinkerforge;

namespace GarmeVan.Plugin.Tinkerforge
{
    [Obfuscation(ApplyToMembers = true, Exclude = true, Feature = "renaming")]
    public class Plugin : IPlugin<TinkerforgePluginConfiguration>, IRPCInstance
    {
        private readonly ILogger logger;

        /// <summary>
        /// Signalled by the Connected handler to release Connect; it is null outside Connect.
        /// </summary>
        private ManualResetEvent connectingFinishedEvent;

        public Plugin(ILogger logger, IDevices devices)
        {
            this.logger = logger;
            // Passes this assembly's own location to LoadDeviceAssembly.
            devices.LoadDeviceAssembly(Assembly.GetExecutingAssembly().Location);
        }

        [RPC(null, CacheType.Permanent)]
        public DeviceIndentity[] EnumeratedDevices { get; private set; } = Array.Empty<DeviceIndentity>();

        internal IPConnection IPConnection { get; private set; }

        public PluginManifest Manifest { get; private set; }

        public PluginConfig PluginConfiguration { get; private set; }

        public TinkerforgePluginConfiguration Configuration { get; private set; }

        public void Initialize(PluginConfig configuration, PluginManifest manifest)
        {
            PluginConfiguration = configuration;
            Manifest = manifest;
            // A JToken is deserialized, an already typed object is used as is, and anything else,
            // including null, falls back to defaults: localhost, port 4280 and a 0.5 s wait.
            switch (PluginConfiguration.Configuration)
            {
                case JToken jtoken:
                    Configuration = jtoken.ToObject<TinkerforgePluginConfiguration>();
                    break;

                case TinkerforgePluginConfiguration config:
                    Configuration = config;
                    break;

                default:
                    Configuration = new TinkerforgePluginConfiguration();
                    break;
            }

            Connect();
        }

        public void Dispose()
        {
            Disconnect();
        }

        private void Connect()
        {
            using (connectingFinishedEvent = new ManualResetEvent(false))
            {
                IPConnection = new IPConnection();
                IPConnection.Connected += IpConnection_Connected;
                IPConnection.Connect(Configuration.Host, Configuration.Port);
                // Waits with no timeout; the handler's finally sets the event even when
                // authentication or enumeration throws.
                connectingFinishedEvent.WaitOne();
                connectingFinishedEvent = null;
            }
        }

        /// <summary>
        /// Runs on each Connected event. Events that arrive after Connect has returned repeat
        /// authentication and enumeration, but connectingFinishedEvent is then null, so nothing is
        /// signalled.
        /// </summary>
        private async void IpConnection_Connected(IPConnection sender, short connectReason)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(Configuration.Authentication))
                {
                    try
                    {
                        sender.Authenticate(Configuration.Authentication);
                    }
                    catch (TinkerforgeException)
                    {
                        // A failed authentication is only logged, and enumeration still proceeds.
                        logger.Error("Could not authenticate.", "Tinkerforge");
                    }
                }

                // A wait period of zero or less skips enumeration, so devices can then only be
                // bound through a configured Uid, because lookups by position or type search an
                // empty list.
                if (Configuration.EnumerationWaitPeriodInSeconds > 0)
                {
                    using (var enumerator = new DeviceEnumerator(IPConnection))
                    {
                        // Example: the default 0.5 becomes a 500 ms quiet window for
                        // DeviceEnumerator.
                        EnumeratedDevices = await enumerator.EnumerateAsync(TimeSpan.FromSeconds(Configuration.EnumerationWaitPeriodInSeconds)).ConfigureAwait(false);
                    }
                }
                else
                {
                    EnumeratedDevices = Array.Empty<DeviceIndentity>();
                }
            }
            finally
            {
                connectingFinishedEvent?.Set();
            }
        }

        private void Disconnect()
        {
            // Null-conditional because Dispose can run when no connection was ever assigned.
            IPConnection?.Disconnect();
            IPConnection = null;
        }
    }
}
