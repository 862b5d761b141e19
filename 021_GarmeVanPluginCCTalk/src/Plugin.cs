/*
 * Entry point of the ccTalk plugin. Its constructor loads this assembly into the device registry,
 * and it holds one DeviceDetector that every CCTalkDevice uses through FindDevice. Detection and
 * disposal take the same lock, so only one of them runs at a time. Initialize simply stores the
 * configuration and manifest it is given.
 */
using CCTalk;
using CCTalk.Devices;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Plugins;
using System.Linq;
using System.Reflection;
using Configuration = GarmeVan.Configuration;

namespace GarmeVan.Plugin.CCTalk
{
    [Obfuscation(ApplyToMembers = true, Exclude = true, Feature = "renaming")]
    public class Plugin : IPlugin
    {
        private readonly DeviceDetector deviceDetector = new DeviceDetector();
        private readonly object syncRoot = new object();

        public Plugin(IDevices devices)
        {
            // Loads this assembly into the device registry, which is the step that makes the
            // device types defined here known to it.
            devices.LoadDeviceAssembly(Assembly.GetExecutingAssembly().Location);
        }

        public PluginManifest Manifest { get; private set; }
        public Configuration.PluginConfig PluginConfiguration { get; private set; }

        public void Initialize(Configuration.PluginConfig configuration, PluginManifest manifest)
        {
            PluginConfiguration = configuration;
            Manifest = manifest;
        }

        public void Dispose()
        {
            lock (syncRoot)
            {
                // Taking the lock means the detector cannot be disposed while a FindDevice call is
                // still using it.
                deviceDetector.Dispose();
            }
        }


        /// <summary>
        /// Builds detection settings from the port and the optional address, encryption key and
        /// equipment category, and returns the first device found or null. CCTalkDevice.OnStart
        /// turns null into an exception.
        /// </summary>
        internal Device FindDevice(CCTalkDeviceConfig config, byte comPort)
        {
            lock (syncRoot)
            {
                var settings = new DeviceDetectionSettings
                {
                    ComPort = comPort,
                    Address = config.Address,
                    EncryptionKey = config.EncryptionKey,
                    EquipmentCategory = config.EquipmentCategory
                };
                var devices = deviceDetector.Detect(settings);

                return devices.Devices.FirstOrDefault();
            }
        }
    }
}
