using CCTalk.Devices;
using CCTalk.FeatureSets;

namespace CCTalk.DeviceFeatureSetsCreators
{
    public class SmartHopper : IDeviceFeatureSetsCreator
    {
        /// <summary>
        /// Determines if the feature sets can be created for the type of device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool CanCreateFeatureSets(Device device)
        {
            return device.EquipmentCategory == "SMART_HOPPER";
        }

        /// <summary>
        /// Creates the feature sets for the type of device
        /// Note the MasterInhibitFeatureSet is created for testing only - it would normally be controlled by the main controller board
        /// </summary>
        /// <param name="device"></param>
        public void CreateFeatureSets(Device device)
        {
            device.AddFeatureSet<MasterInhibitFeatureSet>();
            device.AddFeatureSet<PinCapableFeatureSet>();
            device.AddFeatureSet<SmartHopperFeatureSet>();
        }
    }
}
