/*
 * Polls a smart hopper's status and turns new statuses into events, and wraps its payout, stock
 * and emptying commands. Each poll can return several statuses, and they are handled in order
 * against lastStatus and isIdle. Exact repeats and consecutive idle statuses are skipped. A change
 * of idle state raises Idle or NotIdle, then StatusReceived, then a dispensing, dispensed or
 * emptied event where one applies. GetStoredMoney combines the device setup with route and amount
 * queries for each denomination.
 */
using System;
using System.Collections.Generic;
using CCTalk.Commands.SmartHopper;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    /// <summary>
    /// One entry per denomination from GetStoredMoney, holding the amount, route and money details
    /// the device reports for it.
    /// </summary>
    public class StoredMoneyInfo
    {
        public short Amount;
        public MoneyInfoBase Money;
        public GetNoteRoute.Route Route;
    }

    public class SmartHopperFeatureSet : FeatureSetBase, IEventPollFeatureSet
    {
        private bool isIdle;
        private RequestStatus.Status lastStatus;
        /// <summary>
        /// Every status that passes the repeat and idle checks is appended, and nothing removes
        /// entries, so the list keeps growing while the object lives.
        /// </summary>
        private readonly List<RequestStatus.Status> allStates = new List<RequestStatus.Status>();

        public SmartHopperFeatureSet(Device device) : base(device)
        {
        }

        public TimeSpan EventReadInterval => TimeSpan.FromMilliseconds(200);

        public void OnPollEvents()
        {
            ReadStatus();
        }

        public event StatusEventHandler StatusReceived;

        public event StatusEventHandler Dispensing;

        public event StatusEventHandler Dispensed;

        public event StatusEventHandler Idle;

        public event StatusEventHandler NotIdle;

        public event StatusEventHandler Emptied;

        private void ReadStatus()
        {
            var statuses = RequestStatus.Execute(Device);
            if (statuses == null)
            {
                // A failed poll forgets the last status, so an identical status on the next poll
                // is handled as new.
                lastStatus = null;
                return;
            }

            foreach (var status in statuses)
            {
                ReadStatus(status);
            }
        }

        private void ReadStatus(RequestStatus.Status status)
        {
            if (status == null)
            {
                // A null reply means no event received
                lastStatus = null;
                return;
            }

            if (status.Equals(lastStatus))
            {
                // Duplicate status
                return;
            }

            lastStatus = status;

            var newIdle = status.Event == RequestStatus.StatusEvent.Idle;

            // A consecutive idle status that differs still updates lastStatus, but it raises
            // nothing and is not recorded.
            if (isIdle && newIdle)
            {
                // No state change
                return;
            }

            // For example, with isIdle false an Idle status raises Idle, then StatusReceived. A
            // Dispensing status after an idle one raises NotIdle, StatusReceived, then Dispensing.
            if (isIdle != newIdle)
            {
                if (newIdle)
                    Idle?.Invoke(status);
                else
                    NotIdle?.Invoke(status);
            }

            isIdle = newIdle;

            allStates.Add(status);

            StatusReceived?.Invoke(status);

            switch (status.Event)
            {
                case RequestStatus.StatusEvent.Dispensing:
                    Dispensing?.Invoke(status);
                    break;
                case RequestStatus.StatusEvent.Dispensed:
                    Dispensed?.Invoke(status);
                    break;
                case RequestStatus.StatusEvent.SmartEmptied:
                    Emptied?.Invoke(status);
                    break;
            }
        }

        public StoredMoneyInfo[] GetStoredMoney()
        {
            var result = new List<StoredMoneyInfo>();
            // Each denomination costs two further device requests, one for its route and one for
            // its amount.
            var moneyInfos = GetDeviceSetup.Execute(Device);

            foreach (var moneyInfo in moneyInfos)
            {
                var route = GetNoteRoute.Execute(moneyInfo, Device);
                var amount = GetNoteAmount.Execute(moneyInfo, Device);

                result.Add(new StoredMoneyInfo
                {
                    Money = moneyInfo,
                    Amount = amount,
                    Route = route
                });
            }

            return result.ToArray();
        }

        public PayByDenomination.Status Payout(PayByDenomination.Denomination[] denominations)
        {
            return PayByDenomination.Execute(denominations, Device);
        }

        public bool Payout(MoneyInfoBase money)
        {
            return PayoutAmount.Execute(money, Device);
        }

        public bool AddDenomination(MoneyInfoBase money, short amount)
        {
            return AddNoteAmount.Execute(money, amount, Device);
        }

        public short GetDenomination(MoneyInfoBase money)
        {
            return GetNoteAmount.Execute(money, Device);
        }

        public bool Empty()
        {
            // The port lock is held across both commands, so other callers that take the same lock
            // cannot run between them. The statuses read here are discarded and never reach the
            // poll handlers.
            using (Device.Port.Lock())
            {
                RequestStatus.Execute(Device);
                return SmartEmpty.Execute(Device);
            }
        }
    }
}
