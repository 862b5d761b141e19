/*
 * Turns a coin acceptor's buffered credit and error codes into money and escrow notifications.
 * OnPollEvents reads the codes newer than the stored counter and dispatches each one by kind.
 * Coin-position events resolve to a cached CoinInfo and are raised as rejected, accepted or
 * escrowed. Value-only events carry an amount with no coin identity. Error codes go to MoneyError.
 * The Money and Escrow feature sets are fetched from the Device on first use and then kept.
 */
using System;
using System.Collections.Generic;
using CCTalk.Commands.CoinAcceptor;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class CoinAcceptorFeatureSet : FeatureSetBase, IEventPollFeatureSet
    {
        private EscrowFeatureSet escrowFeatureSet;
        private MoneyFeatureSet moneyFeatureSet;

        /// <summary>
        /// Keyed by coin position; SetCoinInfo removes an entry only after the device accepts the
        /// write.
        /// </summary>
        private readonly Dictionary<byte, CoinInfo> cachedCoinInfos = new Dictionary<byte, CoinInfo>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// -1 means the buffer has not been read yet; the command advances this value through its
        /// ref parameter.
        /// </summary>
        private int eventCounter = -1;

        public CoinAcceptorFeatureSet(Device device) : base(device)
        {
        }

        protected MoneyFeatureSet MoneyFeatureSet
        {
            get
            {
                if (moneyFeatureSet == null)
                    moneyFeatureSet = Device.GetFeatureSet<MoneyFeatureSet>();

                return moneyFeatureSet;
            }
        }

        protected EscrowFeatureSet EscrowFeatureSet
        {
            get
            {
                if (escrowFeatureSet == null)
                    escrowFeatureSet = Device.GetFeatureSet<EscrowFeatureSet>();

                return escrowFeatureSet;
            }
        }

        public void OnPollEvents()
        {
            // Don't process the first time through to establish the current buffer value
            var firstTime = eventCounter == -1;

            // The first call only records the device's counter, so codes buffered before the first
            // poll are never raised.
            var events = ReadBufferedCreditOrErrorCodes.Execute(ref eventCounter, Device);
            if (firstTime)
            {
                return;
            }

            foreach (var @event in events)
            {
                HandleCoinEvent(@event);
            }
        }

        public TimeSpan EventReadInterval => TimeSpan.FromMilliseconds(200);

        public event CoinAcceptorMoneyErrorEventHandler MoneyError;

        /// <summary>
        /// Event kinds other than these three are ignored.
        /// </summary>
        private void HandleCoinEvent(ReadBufferedCreditOrErrorCodes.Event @event)
        {
            if (@event is ReadBufferedCreditOrErrorCodes.CoinEvent coinEvent)
            {
                HandleCoinEvent(coinEvent);
            }
            else if (@event is ReadBufferedCreditOrErrorCodes.CoinValueEvent coinValueEvent)
            {
                HandleCoinValueEvent(coinValueEvent);
            }
            else if (@event is ReadBufferedCreditOrErrorCodes.ErrorEvent errorEvent)
            {
                MoneyError?.Invoke(this, errorEvent.ErrorCode);
            }
        }

        private void HandleCoinValueEvent(ReadBufferedCreditOrErrorCodes.CoinValueEvent coinValueEvent)
        {
            // Null is passed as the money because a value event has no coin identity. Value events
            // that are neither accepted nor escrowed raise nothing.
            if (coinValueEvent.EventType == ReadBufferedCreditOrErrorCodes.EventTypes.Accepted)
            {
                MoneyFeatureSet?.FireMoneyAccepted(null, coinValueEvent.Value);
            }
            else if (coinValueEvent.EventType == ReadBufferedCreditOrErrorCodes.EventTypes.Escrowed)
            {
                EscrowFeatureSet?.SetEscrowedMoney(null, coinValueEvent.Value);
            }
        }

        private void HandleCoinEvent(ReadBufferedCreditOrErrorCodes.CoinEvent coinEvent)
        {
            // The lookup runs before the type is checked, so it happens for every coin event,
            // including types that are then ignored.
            var coinInfo = GetCoinInfo(coinEvent.CoinPosition);

            if (coinEvent.EventType == ReadBufferedCreditOrErrorCodes.EventTypes.Rejected)
            {
                MoneyFeatureSet?.FireMoneyRejected(coinInfo, (decimal)coinInfo.Value);
            }
            else if (coinEvent.EventType == ReadBufferedCreditOrErrorCodes.EventTypes.Accepted)
            {
                MoneyFeatureSet?.FireMoneyAccepted(coinInfo, (decimal)coinInfo.Value);
            }
            else if (coinEvent.EventType == ReadBufferedCreditOrErrorCodes.EventTypes.Escrowed)
            {
                EscrowFeatureSet?.SetEscrowedMoney(coinInfo, (decimal)coinInfo.Value);
            }
        }

        /// <summary>
        /// Retrieves the coin id based on the coin position
        /// </summary>
        /// <param name="coinPosition"></param>
        /// <returns></returns>
        public CoinInfo GetCoinInfo(byte coinPosition)
        {
            // The lock also covers the device request, so concurrent callers asking for one
            // position cause only one request and never a duplicate-key Add.
            lock (syncRoot)
            {
                if (cachedCoinInfos.TryGetValue(coinPosition, out var coinInfo))
                {
                    return coinInfo;
                }

                coinInfo = RequestCoinId.Execute(coinPosition, Device);
                cachedCoinInfos.Add(coinPosition, coinInfo);

                return coinInfo;
            }
        }

        public bool SetCoinInfo(byte coinPosition, CoinInfo coinInfo)
        {
            lock (syncRoot)
            {
                // A failed write keeps the old cached entry; only a confirmed write forces a fresh
                // read.
                var success = ModifyCoinId.Execute(coinPosition, coinInfo, Device);
                if (success)
                    cachedCoinInfos.Remove(coinPosition);

                return success;
            }
        }

        /// <summary>
        /// Returns the coin id's of positions 1 to 16
        /// </summary>
        /// <returns></returns>
        public CoinInfo[] GetCoinInfos()
        {
            var result = new List<CoinInfo>();

            // Positions are 1-based, so result[0] holds position 1. Each uncached position costs
            // one device request.
            for (byte coinPosition = 0x01; coinPosition <= 16; coinPosition++)
            {
                var coinInfo = GetCoinInfo(coinPosition);
                result.Add(coinInfo);
            }

            return result.ToArray();
        }
    }
}
