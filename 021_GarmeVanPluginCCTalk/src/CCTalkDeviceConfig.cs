/*
 * Settings for one ccTalk device: hints for detection plus per-feature-set settings, added to the
 * common hardware configuration.
 */
using GarmeVan.Modules.Devices;
using GarmeVan.Plugin.CCTalk.FeatureSets;
using System;

namespace GarmeVan.Plugin.CCTalk
{
    public class CCTalkDeviceConfig : HardwareDeviceConfig
    {
        public byte? Address { get; set; }
        public int? EncryptionKey { get; set; }
        public string EquipmentCategory { get; set; }
        /// <summary>
        /// Defaults to an empty array, so the lookup in FeatureSetBase finds no entry when this
        /// setting is omitted.
        /// </summary>
        public FeatureSetConfiguration[] FeatureSetConfigurations { get; set; } = Array.Empty<FeatureSetConfiguration>();
    }
}
