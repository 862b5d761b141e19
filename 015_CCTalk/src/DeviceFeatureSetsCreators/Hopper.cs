/*
 * Gives any device whose equipment category maps to Payout the master-inhibit, PIN, emergency-stop
 * and hopper feature sets. AddFeatureSet returns an existing instance instead of adding a second
 * one of the same type.
 */
using CCTalk.FeatureSets;

namespace CCTalk.DeviceFeatureSetsCreators
{
    public class Hopper : IDeviceFeatureSetsCreator
    {
        public bool CanCreateFeatureSets(Devices.Device device)
        {
            return EquipmentCategoryHelper.GetCategoryFromString(device.EquipmentCategory) == EquipmentCategory.Payout;
        }

        public void CreateFeatureSets(Devices.Device device)
        {
            device.AddFeatureSet<MasterInhibitFeatureSet>();
            device.AddFeatureSet<PinCapableFeatureSet>();
            device.AddFeatureSet<EmergencyStopCapableFeatureSet>();
            device.AddFeatureSet<HopperFeatureSet>();
        }
    }
}
