/*
 * Turns a bill validator's buffered event log into money, escrow and inhibit notifications, and
 * caches note and scaling-factor lookups read from the device. OnPollEvents reads the events newer
 * than the stored counter and dispatches each one by kind. Credits go to the MoneyFeatureSet,
 * pending credits go to the EscrowFeatureSet, and error events go to MoneyEvent along with their
 * side effects. Sibling feature sets are fetched from the Device on first use. The first fetch of
 * the escrow set also subscribes to its decisions, so that those decisions route the held bill.
 */
using System;
using System.Collections.Generic;
using CCTalk.Commands.BillValidator;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class BillValidatorFeatureSet : FeatureSetBase, IEventPollFeatureSet
    {
        private EscrowFeatureSet escrowFeatureSet;
        private MasterInhibitFeatureSet masterInhibitFeatureSet;
        private MoneyFeatureSet moneyFeatureSet;

        /// <summary>
        /// Keyed by country code; an entry is filled on first request and is never removed.
        /// </summary>
        private readonly Dictionary<string, decimal> cachedCountryScalingFactors = new Dictionary<string, decimal>();
        /// <summary>
        /// Keyed by note position; SetNoteInfo removes an entry only after a successful write, so
        /// the next read goes to the device again.
        /// </summary>
        private readonly Dictionary<byte, NoteInfo> cachedNoteInfos = new Dictionary<byte, NoteInfo>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// -1 means the buffer has not been read yet; ReadBufferedBillEvents advances this value
        /// through its ref parameter.
        /// </summary>
        private int eventCounter = -1;


        public BillValidatorFeatureSet(Device device) : base(device)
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
                {
                    escrowFeatureSet = Device.GetFeatureSet<EscrowFeatureSet>();
                    // Handlers are attached only when a lookup succeeds, so they are added once. A
                    // null result is looked up again on the next access, which happens during
                    // event handling.
                    if (escrowFeatureSet != null)
                    {
                        escrowFeatureSet.Accepted += EscrowFeatureSet_Accepted;
                        escrowFeatureSet.Rejected += EscrowFeatureSet_Rejected;
                        escrowFeatureSet.ExtendTimeout += EscrowFeatureSet_ExtendTimeout;
                    }
                }

                return escrowFeatureSet;
            }
        }

        protected MasterInhibitFeatureSet MasterInhibitFeatureSet
        {
            get
            {
                if (masterInhibitFeatureSet == null)
                    masterInhibitFeatureSet = Device.GetFeatureSet<MasterInhibitFeatureSet>();

                return masterInhibitFeatureSet;
            }
        }

        public TimeSpan EventReadInterval => TimeSpan.FromMilliseconds(200);

        public void OnPollEvents()
        {
            // Don't process the first time through to establish the current buffer value
            var firstTime = eventCounter == -1;

            // The first call only syncs the counter, so events already in the device buffer before
            // the first poll are never raised.
            var events = ReadBufferedBillEvents.Execute(ref eventCounter, Device);
            if (firstTime)
            {
                return;
            }

            foreach (var @event in events)
            {
                HandleBillEvent(@event);
            }
        }
        
        public event BillValidatorEventHandler MoneyEvent;

        /// <summary>
        /// These three handlers turn the escrow feature set's Accept, Reject and
        /// ExtendEscrowTimeout decisions into RouteBill commands on this validator.
        /// </summary>
        private void EscrowFeatureSet_ExtendTimeout(EscrowFeatureSet featureSet)
        {
            RouteBill.Execute(RouteBill.RouteType.ExtendEscrowTimeout, Device);
        }

        private void EscrowFeatureSet_Rejected(EscrowFeatureSet device, MoneyInfo moneyInfo, decimal value)
        {
            RouteBill.Execute(RouteBill.RouteType.ReturnBill, Device);
        }

        private void EscrowFeatureSet_Accepted(EscrowFeatureSet device, MoneyInfo moneyInfo, decimal value)
        {
            RouteBill.Execute(RouteBill.RouteType.SendToCashboxOrStacker, Device);
        }

        protected void HandleBillEvent(ReadBufferedBillEvents.Event @event)
        {
            // Event kinds other than bill and error events are ignored.
            if (@event is ReadBufferedBillEvents.BillEvent billEvent)
            {
                HandleBillEvent(billEvent);
            }
            else if (@event is ReadBufferedBillEvents.ErrorEvent genericEvent)
            {
                HandleGenericEvent(genericEvent);
            }
        }

        private void HandleGenericEvent(ReadBufferedBillEvents.ErrorEvent genericEvent)
        {
            // Every error event reaches MoneyEvent first; the checks below are independent, so one
            // event can trigger more than one of them.
            MoneyEvent?.Invoke(this, genericEvent.ErrorCode, genericEvent.EventType);

            // Raises StatusChanged with false directly, without querying or writing the device.
            if (genericEvent.ErrorCode == BillValidatorEventCode.NoCode)
                MasterInhibitFeatureSet?.FireStatusChanged(false);

            // Clearing the escrow raises Cleared if anything was held; no route command is sent.
            if (genericEvent.ErrorCode == BillValidatorEventCode.BillReturnedFromEscrow)
                EscrowFeatureSet?.ClearEscrowedMoney();

            // A reject without a note is reported with null money and a value of 0.
            if (genericEvent.EventType == BillValidatorEventType.Reject)
                MoneyFeatureSet?.FireMoneyRejected(null, 0);
        }

        private void HandleBillEvent(ReadBufferedBillEvents.BillEvent billEvent)
        {
            var note = GetNoteInfo(billEvent.NotePosition);
            // RequestBillId may give null, and the null is cached too, so events for that position
            // stay silent until SetNoteInfo clears the entry.
            if (note == null) return;

            // Any type other than Credit or PendingCredit is reported as a rejection of that note.
            if (billEvent.EventType == BillValidatorEventType.Credit)
                MoneyFeatureSet?.FireMoneyAccepted(note, (decimal)note.Value);
            else if (billEvent.EventType == BillValidatorEventType.PendingCredit)
                EscrowFeatureSet?.SetEscrowedMoney(note, (decimal)note.Value);
            else MoneyFeatureSet?.FireMoneyRejected(note, (decimal)note.Value);
        }

        /// <summary>
        /// Retrieves the note id based on the note position
        /// </summary>
        /// <param name="notePosition"></param>
        /// <returns></returns>
        public NoteInfo GetNoteInfo(byte notePosition)
        {
            // The lock also covers the device request, so concurrent callers asking for one
            // position cause only one request and never a duplicate-key Add.
            lock (syncRoot)
            {
                if (cachedNoteInfos.TryGetValue(notePosition, out var noteInfo))
                {
                    return noteInfo;
                }

                noteInfo = RequestBillId.Execute(notePosition, Device);
                cachedNoteInfos.Add(notePosition, noteInfo);

                return noteInfo;
            }
        }

        public bool SetNoteInfo(byte notePosition, NoteInfo noteInfo)
        {
            lock (syncRoot)
            {
                // The device write runs under the same lock as reads, so a read cannot re-cache
                // the old value in between.
                var success = ModifyBillId.Execute(notePosition, noteInfo, Device);
                if (success)
                    cachedNoteInfos.Remove(notePosition);

                return success;
            }
        }

        /// <summary>
        /// Returns the note id's of positions 1 to 16
        /// </summary>
        /// <returns></returns>
        public NoteInfo[] GetNoteInfos()
        {
            var result = new List<NoteInfo>();

            // Positions are 1-based, so result[0] holds position 1. Each uncached position costs
            // one device request.
            for (byte notePosition = 0x01; notePosition <= 16; notePosition++)
            {
                var noteInfo = GetNoteInfo(notePosition);
                result.Add(noteInfo);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Gets the country scaling factor for the given country code
        /// </summary>
        /// <param name="countryCode"></param>
        /// <returns></returns>
        public decimal GetCountryScalingFactor(string countryCode)
        {
            lock (syncRoot)
            {
                if (cachedCountryScalingFactors.TryGetValue(countryCode, out var scalingFactor))
                {
                    return scalingFactor;
                }

                scalingFactor = RequestCountryScalingFactor.Execute(countryCode, Device);
                cachedCountryScalingFactors.Add(countryCode, scalingFactor);

                return scalingFactor;
            }
        }

        /// <summary>
        /// Sets the given note id's on the device starting from position 1 onwards
        /// </summary>
        public void SetNoteInfos(NoteInfo[] notes)
        {
            // Only the first 16 entries are used, and a null entry leaves its position unchanged.
            // For example, a 3-entry array writes positions 1 to 3, and a 20-entry array ignores
            // the last 4. Each write's success result is discarded.
            for (byte position = 1; position <= 16; position++)
            {
                if (position <= notes.Length)
                {
                    var noteId = notes[position - 1];
                    if (noteId != null)
                    {
                        SetNoteInfo(position, noteId);
                    }
                }
            }
        }
    }
}
