using DryIoc;
using JsonRPC;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Modules.Devices
{
    /// <summary>
    /// A sensor for a smart card reader.
    /// </summary>
    [RPC("garmeVan.io.devices.device.smartCardReader", CacheType.None)]
    [Device("SmartCardReader")]
    public partial class SmartCardReader : SensorBase<SmartCardReaderConfig, SmartCardReaderSensorData>, IDisposable
    {
        private object SyncRoot { get; } = new object();

        /// <summary>
        /// The smart card reader.
        /// </summary>
        private global::Windows.Devices.SmartCards.SmartCardReader _reader;

        /// <summary>
        /// The smart card.
        /// </summary>
        private SmartCard _smartCard;

        /// <summary>
        /// Creates a new instance of the <see cref="SmartCardReader"/> class.
        /// </summary>
        /// <param name="deviceRegistrationData">The device registration data.</param>
        /// <param name="container">The container.</param>
        public SmartCardReader(DeviceRegistrationData deviceRegistrationData, IContainer container)
            : base(deviceRegistrationData, container) { }

        /// <summary>Finds a smart card reader.</summary>
        protected override void OnStart()
        {
            lock (SyncRoot)
            {
                InitializeReader().GetAwaiter().GetResult();
            }
        }

        private async Task InitializeReader()
        {
            // find first smart card reader
            var deviceInfo = await DeviceInformation.FindAllAsync(global::Windows.Devices.SmartCards.SmartCardReader.GetDeviceSelector());
            _reader = await global::Windows.Devices.SmartCards.SmartCardReader.FromIdAsync(deviceInfo.First().Id);

            // add events
            _reader.CardAdded += ReaderCardAdded;
            _reader.CardRemoved += ReaderCardRemoved;

            // start watcher
            var _ = Task.Run(MonitorWhileRunning);
        }

        /// <summary>Called when a card is added to the reader.</summary>
        /// <param name="reader">The reader.</param>
        /// <param name="args">The <see cref="global::Windows.Devices.SmartCards.CardAddedEventArgs"/> instance containing the event data.</param>
        private void ReaderCardAdded(global::Windows.Devices.SmartCards.SmartCardReader reader, global::Windows.Devices.SmartCards.CardAddedEventArgs args)
        {
            ProcessCardInfo(args.SmartCard);
        }

        /// <summary>Called when a card is removed from the reader.</summary>
        /// <param name="reader">The reader.</param>
        /// <param name="args">The <see cref="global::Windows.Devices.SmartCards.CardRemovedEventArgs"/> instance containing the event data.</param>
        private void ReaderCardRemoved(global::Windows.Devices.SmartCards.SmartCardReader reader, global::Windows.Devices.SmartCards.CardRemovedEventArgs args)
        {
            HandleRemovedCard();
        }

        private void HandleRemovedCard()
        {
            lock (SyncRoot)
            {
                var card = _smartCard ?? new SmartCard { Name = null, Id = null, Status = global::Windows.Devices.SmartCards.SmartCardStatus.Disconnected };
                _smartCard = null;

                FireDataGenerated(new SmartCardReaderSensorData { SmartCard = card, IsCardRemoved = true });
            }
        }

        private async Task<T> SafeCallWinRtOperation<T>(Func<global::Windows.Foundation.IAsyncOperation<T>> operation)
        {
            try
            {
                return await operation();
            }
            catch
            {
                return default;
            }
        }

        private async Task MonitorWhileRunning()
        {
            try
            {
                var card = (await _reader.FindAllCardsAsync()).FirstOrDefault();

                if (card is not null)
                    ProcessCardInfo(card);
            }
            catch { }
        }

    }
}
