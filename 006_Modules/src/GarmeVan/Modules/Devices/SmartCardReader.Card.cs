using Windows.Devices.SmartCards;

namespace GarmeVan.Modules.Devices
{
    public partial class SmartCardReader
    {
        /// <summary>Reports the card now in the reader.</summary>
        /// <param name="card">The card.</param>
        private void ProcessCardInfo(global::Windows.Devices.SmartCards.SmartCard card)
        {
            var status = SafeCallWinRtOperation(card.GetStatusAsync).GetAwaiter().GetResult();
            lock (SyncRoot)
            {
                _smartCard = new SmartCard
                {
                    Id = card.Reader.DeviceId,
                    Name = card.Reader.Name,
                    Status = status,
                    IsValid = status != SmartCardStatus.Disconnected && status != SmartCardStatus.Unresponsive
                };

                FireDataGenerated(new SmartCardReaderSensorData { SmartCard = _smartCard, IsCardAdded = true });
            }
        }

        /// <summary>Releases the reader.</summary>
        protected override void OnStop()
        {
            lock (SyncRoot)
            {
                if (_reader != null)
                {
                    _reader.CardAdded -= ReaderCardAdded;
                    _reader.CardRemoved -= ReaderCardRemoved;
                    _reader = null;
                }

                _smartCard = null;
            }
        }
    }

    public class SmartCardReaderConfig : SensorConfig
    {
    }
}
