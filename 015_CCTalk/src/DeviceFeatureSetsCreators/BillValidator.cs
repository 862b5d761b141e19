using CCTalk.Devices;
using CCTalk.FeatureSets;

namespace CCTalk.DeviceFeatureSetsCreators
{
    public class BillValidator : IDeviceFeatureSetsCreator
    {
        /// <summary>
        /// Determines if the feature sets can be created for the type of device
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool CanCreateFeatureSets(Device device)
        {
            return EquipmentCategoryHelper.GetCategoryFromString(device.EquipmentCategory) == EquipmentCategory.BillValidator;
        }

        /// <summary>
        /// Creates the feature sets for the type of device
        /// Note the MasterInhibitFeatureSet and InhibitFeatureSet is created for testing only - it would normally be controlled by the main controller board
        /// </summary>
        /// <param name="device"></param>
        public void CreateFeatureSets(Device device)
        {
            device.AddFeatureSet<InhibitFeatureSet>();
            device.AddFeatureSet<MasterInhibitFeatureSet>();
            device.AddFeatureSet<MoneyFeatureSet>();
            device.AddFeatureSet<EscrowFeatureSet>();
            device.AddFeatureSet<BillValidatorFeatureSet>();
        }
    }
}
