using CCTalk.Commands;
using CCTalk.FeatureSets;

namespace CCTalk.DeviceFeatureSetsCreators
{
    public class NoteFloat : IDeviceFeatureSetsCreator
    {
        public bool CanCreateFeatureSets(Devices.Device device)
        {
            var category = EquipmentCategoryHelper.GetCategoryFromString(device.EquipmentCategory);
            if (category != EquipmentCategory.BillValidator)
            {
                return false;
            }

            if (device.ManufacturerId != "ITL")
            {
                return false;
            }

            if (device.ProductCode == "NV11")
            {
                return true;
            }

            // try and detect if the Disable Payout Device command succeeds to determine if this is a NoteFloat 
            // (if it is a moneyflow device then it will return and it is not a note float, if it is a note float it will respond with an error)

            device.ResponseStartTimeoutInMilliseconds = 100;
            var result = Commands.NoteFloat.DisablePayoutDevice.Execute(device);
            device.ResponseStartTimeoutInMilliseconds = 2000;
            return result;
        }

        public void CreateFeatureSets(Devices.Device device)
        {
            device.AddFeatureSet<NoteFloatFeatureSet>();
        }
    }
}
