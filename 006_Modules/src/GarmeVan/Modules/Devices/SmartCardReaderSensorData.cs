/*
 * Smart card reader events: flags report an added or removed card, and SmartCard carries its ID,
 * name and Windows Runtime SmartCardStatus.
 */
using Windows.Devices.SmartCards;

namespace GarmeVan.Modules.Devices
{
    public class SmartCard
    {
        public bool IsValid;
        public string Id;
        public string Name;
        public SmartCardStatus Status;
    }

    public class SmartCardReaderSensorData
    {
        public bool IsCardRemoved;
        public bool IsCardAdded;
        public SmartCard SmartCard;
    }
}
