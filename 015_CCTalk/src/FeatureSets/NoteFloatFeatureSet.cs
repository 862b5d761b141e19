/*
 * Drives a note float payout unit by sending direct device commands: enable, disable, dispense,
 * empty to cashbox, read the count, and get or set the payout channel. OnPollEvents asks for
 * status and passes in the previous status, so the command can judge what is new. A non-null
 * result replaces the stored status and raises the event that matches its type.
 */
using System;
using CCTalk.Commands.NoteFloat;
using CCTalk.Devices;

namespace CCTalk.FeatureSets
{
    public class NoteFloatFeatureSet : FeatureSetBase, IEventPollFeatureSet
    {
        public TimeSpan EventReadInterval => TimeSpan.FromMilliseconds(200);
        /// <summary>
        /// Seeded with EventId -1 so the first poll has a previous status to pass in, rather than
        /// null.
        /// </summary>
        private ReadNV11Status.Status lastStatus = new ReadNV11Status.Status { EventId = -1 };

        public NoteFloatFeatureSet(Device device) : base(device)
        {
        }

        public event NoteFloatDispensingEventHandler Dispensing;
        public event NoteFloatDispensedEventHandler Dispensed;
        public event NoteFloatDispensingFailedEventHandler DispensingFailed;
        public event NoteFloatEmptyingEventHandler Emptying;
        public event NoteFloatEmptiedEventHandler Emptied;

        public bool Enable()
        {
            return EnablePayoutDevice.Execute(Device);
        }

        public bool Disable()
        {
            return DisablePayoutDevice.Execute(Device);
        }

        public bool Dispense(byte count)
        {
            // Four commands run in order: pump RNG, request cipher, enable, then dispense. Only
            // the last result is returned, so failures of the earlier three are not reported.
            PumpRNG.Execute(Device);
            RequestCipher.Execute(Device);
            EnablePayoutDevice.Execute(Device);
            return DispenseNotes.Execute(count, Device);
        }

        public bool EmptyToCashbox()
        {
            return CCTalk.Commands.NoteFloat.EmptyToCashbox.Execute(Device);
        }

        public byte GetCurrentCount()
        {
            return RequestCurrentNoteFloatCount.Execute(Device);
        }

        public void SetPayoutDenominationChannel(byte value)
        {
            CCTalk.Commands.NoteFloat.SetPayoutDenominationChannel.Execute(value, Device);
        }

        public byte GetPayoutDenominationChannel()
        {
            return CCTalk.Commands.NoteFloat.GetPayoutDenominationChannel.Execute(Device);
        }

        public void OnPollEvents()
        {
            var status = ReadNV11Status.Execute(lastStatus, Device);
            // A null result leaves lastStatus unchanged, so the next poll is judged against the
            // same previous status.
            if (status != null)
            {
                lastStatus = status;
                HandleStatusUpdate(status);
            }
        }

        private void HandleStatusUpdate(ReadNV11Status.Status newStatus)
        {
            // Types other than these five raise nothing, but the status has already been stored as
            // the last one.
            switch (newStatus.Type)
            {
                case ReadNV11Status.EventType.Dispensing:
                    Dispensing?.Invoke(this, newStatus.Remain, newStatus.Paid);
                    break;
                case ReadNV11Status.EventType.Dispensed:
                    Dispensed?.Invoke(this, newStatus.Paid);
                    break;
                case ReadNV11Status.EventType.DispensingFailed:
                    DispensingFailed?.Invoke(this, newStatus.Paid, newStatus.Unpaid);
                    break;
                case ReadNV11Status.EventType.Emptying:
                    Emptying?.Invoke(this, newStatus.Store);
                    break;
                case ReadNV11Status.EventType.Emptied:
                    Emptied?.Invoke(this, newStatus.Stored);
                    break;
            }
        }
    }
}
