/*
 * Keeps a list of feature-set creators and, for a device, runs every creator whose check accepts
 * it. Register inserts at the front, so later registrations are consulted first. With the
 * constructor's defaults, SmartHopper is checked first and BillValidator last. The static Instance
 * is the one Device.AddFeatureSets uses.
 */
using System.Collections.Generic;

namespace CCTalk.DeviceFeatureSetsCreators
{
    public class DeviceFeatureSetsCreator
    {
        private readonly List<IDeviceFeatureSetsCreator> registeredCreators = new List<IDeviceFeatureSetsCreator>();

        public static DeviceFeatureSetsCreator Instance = new DeviceFeatureSetsCreator();

        public DeviceFeatureSetsCreator()
        {
            Register(new BillValidator());
            Register(new NoteFloat());
            Register(new CoinAcceptor());
            Register(new Hopper());
            Register(new SmartHopper());
        }

        public void Register(IDeviceFeatureSetsCreator creator)
        {
            lock (registeredCreators)
            {
                // Every matching creator runs, not just the first one, so this order only sets the
                // sequence of AddFeatureSet calls.
                registeredCreators.Insert(0, creator);
            }
        }

        public void AddFeatureSets(Devices.Device device)
        {
            lock (registeredCreators)
            {
                foreach (var creator in registeredCreators)
                {
                    // A check may itself send commands to the device, for example by reading
                    // EquipmentCategory.
                    if (creator.CanCreateFeatureSets(device))
                    {
                        creator.CreateFeatureSets(device);
                    }
                }
            }
        }
    }
}
