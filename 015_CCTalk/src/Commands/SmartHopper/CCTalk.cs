/*
 * Wraps device commands over a serial protocol as static classes, each holding one shared Command
 * instance built for a fixed header and an Execute method that sends a payload and returns one
 * field of the typed response. Responses fill their fields in OnResponseReceived by parsing the
 * response frame's data bytes. The smart hopper status response walks its data as a run of
 * variable-length event records: it picks a Status subclass for each event code, and that subclass
 * consumes its own parameter bytes through a shared ref index. Most note float commands report
 * success as "a reply arrived and its header is Ack". ReadNV11Status needs the caller to pass back
 * the previous Status so it can derive an event type from the change between readings. The coin
 * acceptor commands read and write a coin's ASCII identifier by coin position.
 */
using CCTalk.Commands.SmartHopper;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace CCTalk.Commands.SmartHopper
{
    public static class RequestStatus
    {
        /// <summary>
        /// One static command instance is built once for the RequestStatus header and reused by
        /// every call. Its generic form takes no payload type, so Execute passes only the context.
        /// </summary>
        private static Command<Response, SmartHopperCommandHeader, Header> command = new Command<Response, SmartHopperCommandHeader, Header>(SmartHopperCommandHeader.RequestStatus);

        public static Status[] Execute(ICommandContext commandContext)
        {
            // Returns the array built in Response.OnResponseReceived, which may hold several
            // events from one reply.
            return command.Execute(commandContext).Status;
        }

        public class Response : FrameCommandResponse<SmartHopperCommandHeader>
        {
            /// <summary>
            /// Starts as an empty array, so reading it without a parsed reply yields no statuses
            /// rather than null.
            /// </summary>
            public Status[] Status = System.Array.Empty<Status>();

            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<SmartHopperCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                var statuses = new List<Status>();

                // Each Status constructor advances dataIndex past the bytes it consumes, and the
                // loop stops once the index reaches the frame length. Example: data [1, 1, v0 v1
                // v2 v3, c0 c1 c2, 0] parses as a CurrencyStatus using 1+1+7 = 9 bytes (index 9),
                // then an Idle Status using 1 byte (index 10, equal to Length).
                var dataIndex = 0;
                while (responseFrame.Length - dataIndex > 0)
                {
                    var nextStatus = ReadNextStatus(responseFrame.Data, ref dataIndex);
                    statuses.Add(nextStatus);
                }
                Status = statuses.ToArray();
            }

            /// <summary>
            /// The first byte is the event code, and the index moves past it before any constructor
            /// reads parameters. The case chosen decides how many further bytes belong to this
            /// event, so a code mapped to the wrong class would misalign every later record in the
            /// same reply.
            /// </summary>
            private Status ReadNextStatus(byte[] data, ref int currentDataIndex)
            {
                // The code is cast from a byte, so it is always 0–255 and never yields Error (-1).
                // Values with no enum member still reach the default branch.
                StatusEvent statusEvent = (StatusEvent)data[currentDataIndex++];

                switch (statusEvent)
                {
                    case StatusEvent.Dispensing:
                    case StatusEvent.Dispensed:
                    case StatusEvent.Jammed:
                    case StatusEvent.Halted:
                    case StatusEvent.Floating:
                    case StatusEvent.Floated:
                    case StatusEvent.Timeout:
                    case StatusEvent.CashboxPaid:
                    case StatusEvent.FraudAttempt:
                    case StatusEvent.SmartEmptying:
                    case StatusEvent.SmartEmptied:
                    case StatusEvent.MultipleCoinsAdded:
                        // These events carry a count byte followed by count seven-byte entries,
                        // each a 4-byte value and a 3-byte country code.
                        return new CurrencyStatus(statusEvent, data, ref currentDataIndex);
                    case StatusEvent.IncompletePayout:
                    case StatusEvent.IncompleteFloat:
                        // These events carry a count byte followed by count eleven-byte entries: 4
                        // bytes dispensed, 4 bytes requested, 3 bytes country code.
                        return new IncompletePayoutStatus(statusEvent, data, ref currentDataIndex);
                    case StatusEvent.CoinCredit:
                    case StatusEvent.NoteRead:
                    case StatusEvent.NoteCredit:
                    case StatusEvent.NoteFromFrontAtStart:
                    case StatusEvent.NoteStackedAtStart:
                    case StatusEvent.NoteHeldInBezel:
                        // These events carry exactly one seven-byte value and country code, with
                        // no count byte.
                        return new MoneyInfoStatus(statusEvent, data, ref currentDataIndex);
                    case StatusEvent.CalibrationFault:
                        // A single fault-code byte follows the event code.
                        return new CalibrationErrorStatus(statusEvent, data, ref currentDataIndex);
                    case StatusEvent.PeripheralError:
                        // A device byte and an error byte follow the event code.
                        return new PeripheralErrorStatus(statusEvent, data, ref currentDataIndex);
                    case StatusEvent.PeripheralDeviceDisabled:
                        // A single device byte follows the event code.
                        return new PeripheralDeviceDisabledStatus(statusEvent, data, ref currentDataIndex);
                    default:
                        // Any other code, including unlisted numbers, takes no parameter bytes, so
                        // the index stays just past the event byte.
                        return new Status(statusEvent, data, ref currentDataIndex);
                }
            }
        }

        /// <summary>
        /// Member values are the event codes as they appear in the status data. Codes with no
        /// member, such as 35 or 41–51, are still parsed, as plain Status through the default
        /// branch.
        /// </summary>
        public enum StatusEvent
        {
            Error = -1,
            Idle = 0,
            Dispensing = 1,
            Dispensed = 2,
            CoinsLow = 3,
            Empty = 4,
            Jammed = 5,
            Halted = 6,
            Floating = 7,
            Floated = 8,
            Timeout = 9,
            IncompletePayout = 10,
            IncompleteFloat = 11,
            CashboxPaid = 12,
            CoinCredit = 13,
            Emptying = 14,
            Emptied = 15,
            FraudAttempt = 16,
            Disabled = 17,
            NoteStored = 18,
            SlaveReset = 19,
            NoteRead = 20,
            NoteCredit = 21,
            NoteRejecting = 22,
            NoteRejected = 23,
            NoteStacking = 24,
            NoteStacked = 25,
            NotePathJam = 26,
            NoteStackJam = 27,
            NoteFromFrontAtStart = 28,
            NoteStackedAtStart = 29,
            CashboxFull = 30,
            CashboxRemoved = 31,
            CashboxReplaced = 32,
            LidOpen = 33,
            LidClosed = 34,
            CalibrationFault = 36,
            AttachedMechJam = 37,
            AttachedMechOpen = 38,
            SmartEmptying = 39,
            SmartEmptied = 40,
            BarcodeEscrow = 52,
            BarcodeStacked = 53,
            MultipleCoinsAdded = 54,
            PeripheralError = 55,
            PeripheralDeviceDisabled = 56,
            NoteHeldInBezel = 57
        }

        /// <summary>
        /// Base event record. Subclasses put the exact parameter bytes they consumed into usedData
        /// so that equality covers both the event and its payload.
        /// </summary>
        public class Status : IEquatable<Status>
        {
            public readonly StatusEvent Event;
            /// <summary>
            /// Empty for events without parameters, so SequenceEqual compares two empty arrays and
            /// only the event code decides equality.
            /// </summary>
            protected byte[] usedData = System.Array.Empty<byte>();

            /// <summary>
            /// Reads nothing and leaves the index untouched. It takes data and index only so
            /// subclasses can share the signature and chain to it.
            /// </summary>
            public Status(StatusEvent statusEvent, byte[] data, ref int currentDataIndex)
            {
                Event = statusEvent;
            }

            /// <summary>
            /// Two statuses are equal when their event codes match and their consumed parameter
            /// bytes match byte for byte. The derived fields of the subclasses are not compared
            /// directly.
            /// </summary>
            public bool Equals(Status other)
            {
                if (other == null)
                {
                    return false;
                }
                if (object.ReferenceEquals(this, other))
                {
                    return true;
                }
                return Event == other.Event && usedData.SequenceEqual(other.usedData);
            }

            public override string ToString()
            {
                return String.Format("Event: {0}", Event);
            }
        }

        public class CalibrationErrorStatus : Status
        {
            public readonly byte FaultCode;

            public CalibrationErrorStatus(StatusEvent statusEvent, byte[] data, ref int currentDataIndex) : base(statusEvent, data, ref currentDataIndex)
            {
                // The post-increment both reads the fault code and moves the shared index past it
                // for the next record.
                FaultCode = data[currentDataIndex++];
                usedData = new byte[] { FaultCode };
            }

            public override string ToString()
            {
                return String.Format("CalibrationError: {0}", FaultCode);
            }
        }

        public class PeripheralDeviceDisabledStatus : Status
        {
            public readonly byte DeviceCode;

            public PeripheralDeviceDisabledStatus(StatusEvent statusEvent, byte[] data, ref int currentDataIndex) : base(statusEvent, data, ref currentDataIndex)
            {
                DeviceCode = data[currentDataIndex++];
                usedData = new byte[] { DeviceCode };
            }

            public override string ToString()
            {
                return String.Format("PeripheralDeviceDisabled: {0}", DeviceCode);
            }
        }

        public class PeripheralErrorStatus : Status
        {
            public readonly byte DeviceCode;
            public readonly byte ErrorCode;

            public PeripheralErrorStatus(StatusEvent statusEvent, byte[] data, ref int currentDataIndex) : base(statusEvent, data, ref currentDataIndex)
            {
                DeviceCode = data[currentDataIndex++];
                ErrorCode = data[currentDataIndex++];
                // Both bytes are kept in read order, so Equals distinguishes a swapped device and
                // error code.
                usedData = new byte[] { DeviceCode, ErrorCode };
            }

            public override string ToString()
            {
                return String.Format("PeripheralError: DeviceCode {0} ErrorCode {1}", DeviceCode, ErrorCode);
            }
        }


        /// <summary>
        /// Payload is a fixed seven bytes: a 4-byte integer value followed by a 3-character ASCII
        /// country code.
        /// </summary>
        public class MoneyInfoStatus : Status
        {
            public readonly MoneyInfoBase Value;

            public MoneyInfoStatus(StatusEvent statusEvent, byte[] data, ref int currentDataIndex) : base(statusEvent, data, ref currentDataIndex)
            {
                var valueBuffer = new byte[4];
                var countryCodeBuff = new byte[3];

                // All seven bytes are copied before the index moves, so usedData mirrors the whole
                // record used by Equals.
                usedData = new byte[7];
                System.Array.Copy(data, currentDataIndex, usedData, 0, usedData.Length);

                System.Array.Copy(data, currentDataIndex, valueBuffer, 0, 4);
                currentDataIndex += 4;

                System.Array.Copy(data, currentDataIndex, countryCodeBuff, 0, 3);
                currentDataIndex += 3;

                // BitConverter reads the four bytes in the host machine's byte order.
                var value = BitConverter.ToInt32(valueBuffer, 0);
                var countryCode = Encoding.ASCII.GetString(countryCodeBuff);

                Value = new MoneyInfoBase { CountryCode = countryCode, Value = value };
            }

            public override string ToString()
            {
                return String.Format("Event: {0}\n{1}", Event, Value);
            }
        }
        public class CurrencyStatus : Status
        {
            public readonly MoneyInfoBase[] Currencies;

            public CurrencyStatus(StatusEvent statusEvent, byte[] data, ref int currentDataIndex) : base(statusEvent, data, ref currentDataIndex)
            {
                // The count is read without advancing the index so that the copy into usedData
                // starts at the count byte and includes it.
                byte numDenominations = data[currentDataIndex];

                // Record size is one count byte plus seven bytes per denomination. Example: a
                // count of 2 gives 15 bytes.
                usedData = new byte[numDenominations * 7 + 1];
                System.Array.Copy(data, currentDataIndex, usedData, 0, usedData.Length);
                // Skips the count byte now that it has been captured in usedData.
                currentDataIndex += 1;

                // The buffers are reused across iterations. Each pass converts them into a new
                // value and string before the next copy overwrites them.
                var valueBuffer = new byte[4];
                var countryCodeBuff = new byte[3];

                var currencies = new List<MoneyInfoBase>();
                for (int i = 0; i < numDenominations; i++)
                {
                    System.Array.Copy(data, currentDataIndex, valueBuffer, 0, 4);
                    currentDataIndex += 4;

                    System.Array.Copy(data, currentDataIndex, countryCodeBuff, 0, 3);
                    currentDataIndex += 3;

                    var value = BitConverter.ToInt32(valueBuffer, 0);
                    var countryCode = Encoding.ASCII.GetString(countryCodeBuff);

                    currencies.Add(new MoneyInfoBase { CountryCode = countryCode, Value = value });
                }

                Currencies = currencies.ToArray();
            }

            public override string ToString()
            {
                return String.Format("Event: {0}\n{1}", Event, String.Join("\n", Currencies.Select(c => c.ToString())));
            }
        }

        /// <summary>
        /// Records a payout or float that stopped short, per denomination, with the amounts
        /// requested and actually dispensed.
        /// </summary>
        public class IncompletePayoutStatus : Status
        {
            public class Denomination
            {
                public string CountryCode;
                public int Requested;
                public int Dispensed;

                public override string ToString()
                {
                    return $"Requested: {Requested} Dispensed: {Dispensed} CountryCode: {CountryCode}";
                }
            }

            public readonly Denomination[] Denominations;
            /// <summary>
            /// Total of Dispensed over all denominations; 0 when the count byte is 0.
            /// </summary>
            public readonly int ValueDispensed;
            /// <summary>
            /// Total of Requested over all denominations; 0 when the count byte is 0.
            /// </summary>
            public readonly int ValueRequested;

            public IncompletePayoutStatus(StatusEvent statusEvent, byte[] data, ref int currentDataIndex) : base(statusEvent, data, ref currentDataIndex)
            {
                var valueDispensedBuff = new byte[4];
                var valueRequestedBuff = new byte[4];
                var countryCodeBuff = new byte[3];

                var denominations = new List<Denomination>();

                byte numDenominations = data[currentDataIndex];

                // Each entry is 4 + 4 + 3 = 11 bytes after the count byte. Example: a count of 3
                // gives 34 bytes.
                usedData = new byte[numDenominations * (4 + 4 + 3) + 1];
                System.Array.Copy(data, currentDataIndex, usedData, 0, usedData.Length);
                currentDataIndex += 1;

                for (int i = 0; i < numDenominations; i++)
                {
                    // Within each entry the order is dispensed value, then requested value, then
                    // country code.
                    System.Array.Copy(data, currentDataIndex, valueDispensedBuff, 0, 4);
                    currentDataIndex += 4;

                    System.Array.Copy(data, currentDataIndex, valueRequestedBuff, 0, 4);
                    currentDataIndex += 4;

                    System.Array.Copy(data, currentDataIndex, countryCodeBuff, 0, 3);
                    currentDataIndex += 3;

                    Add(valueDispensedBuff, valueRequestedBuff, countryCodeBuff, denominations);
                }

                Denominations = denominations.ToArray();
                // The totals are computed after the array is built, so they cover exactly the
                // parsed entries.
                ValueDispensed = Denominations.Sum(d => d.Dispensed);
                ValueRequested = Denominations.Sum(d => d.Requested);
            }

            public override string ToString()
            {
                return String.Format("Event: {0}\nValueRequested: {1}\n{2}", Event, ValueRequested, String.Join("\n", Denominations.Select(c => c.ToString())));
            }

            /// <summary>
            /// Converts the three reused buffers into a new Denomination. The values are read in
            /// the host's byte order and the country code is read as ASCII.
            /// </summary>
            private static void Add(byte[] valueDispensedBuff, byte[] valueRequestedBuff, byte[] countryCodeBuff, List<Denomination> currencies)
            {
                var valueDispensed = BitConverter.ToInt32(valueDispensedBuff, 0);
                var valueRequested = BitConverter.ToInt32(valueRequestedBuff, 0);
                var countryCode = Encoding.ASCII.GetString(countryCodeBuff);

                currencies.Add(new Denomination { CountryCode = countryCode, Dispensed = valueDispensed, Requested = valueRequested });
            }
        }

        /// <summary>
        /// Serialises CoinPosition as a one-byte payload.
        /// </summary>
        public class CommandPayload : ICommandPayload
        {
            public byte[] AsBytes()
            {
                var bdata = new byte[1];
                bdata[0] = CoinPosition;
                return bdata;
            }

            public byte CoinPosition;
        }
    }
}

namespace CCTalk.Commands.NoteFloat
{
    public static class DisablePayoutDevice
    {
        /// <summary>
        /// Uses the plain frame response type, so only ReceivedResponse and Header are examined and
        /// no data is parsed.
        /// </summary>
        private static Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header> command =
            new Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.DisablePayoutDevice);

        public static bool Execute(ICommandContext commandContext)
        {
            // Sends a one-byte payload of zero.
            var response = command.Execute(commandContext, ByteBufferPayload.From(new byte[1]));
            // True only when a reply arrived and its header is Ack. A Nak or a missing reply both
            // give false.
            return response.ReceivedResponse && (response.Header == Header.Ack);
        }
    }

    public static class GetPayoutDenominationChannel
    {
        private static Command<ByteBufferPayload, Response, NoteFloatCommandHeader, Header> command =
            new Command<ByteBufferPayload, Response, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.GetPayoutDenominationChannel);

        public class Response : FrameCommandResponse<NoteFloatCommandHeader, Header>
        {
            public override void OnCommandSucceeded()
            {
                // Logs the channel read from the reply as the success entry.
                CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Result.ToString());
            }

            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<NoteFloatCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // Result is read only from an Ack reply, from data index 1. Otherwise it stays 0,
                // which Execute then returns as if it were channel 0.
                if (Header == Header.Ack)
                {
                    Result = responseFrame.Data[1];
                }
            }

            public byte Result;
        }

        public static byte Execute(ICommandContext commandContext)
        {
            return command.Execute(commandContext, ByteBufferPayload.From(new byte[1])).Result;
        }
    }

    public static class SetPayoutDenominationChannel
    {
        private static Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header> command =
           new Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.SetPayoutDenominationChannel);

        public static bool Execute(byte channel, ICommandContext commandContext)
        {
            // The payload is a zero byte followed by the requested channel.
            var response = command.Execute(commandContext, ByteBufferPayload.From(new byte[] { 0, channel }));
            return response.ReceivedResponse && (response.Header == Header.Ack);
        }
    }

    public static class EmptyToCashbox
    {
        private static Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header> command =
            new Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.EmptyToCashbox);

        public static bool Execute(ICommandContext commandContext)
        {
            var response = command.Execute(commandContext, ByteBufferPayload.From(new byte[1]));
            return response.ReceivedResponse && (response.Header == Header.Ack);
        }
    }

    public static class DispenseNotes
    {
        private static Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header> command =
           new Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.DispenseNotes);

        public static bool Execute(byte count, ICommandContext commandContext)
        {
            // The nine leading bytes are fixed, and only the last byte varies with count.
            var response = command.Execute(commandContext, ByteBufferPayload.From(new byte[] { 0x0A, 0x05, 0x0A, 0x0F, 0x14, 0x19, 0x1e, 0x23, 0x28, count }));
            return response.ReceivedResponse && (response.Header == Header.Ack);
        }
    }

    public static class PumpRNG
    {
        private static Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header> command =
           new Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.PumpRNG);

        public static bool Execute(ICommandContext commandContext)
        {
            // Sends a fixed eight-byte payload; the reply is checked only for Ack.
            var response = command.Execute(commandContext, ByteBufferPayload.From(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }));
            return response.ReceivedResponse && (response.Header == Header.Ack);
        }
    }

    public static class EnablePayoutDevice
    {
        private static Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header> command =
           new Command<ByteBufferPayload, FrameCommandResponse<NoteFloatCommandHeader, Header>, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.EnablePayoutDevice);

        public static bool Execute(ICommandContext commandContext)
        {
            // Sends a single fixed byte as the payload.
            var response = command.Execute(commandContext, ByteBufferPayload.From(new byte[] { 0xA5 }));
            return response.ReceivedResponse && (response.Header == Header.Ack);
        }
    }

    public static class ReadNV11Status
    {
        /// <summary>
        /// These types are never received from the device. They are derived in
        /// Response.OnResponseReceived from the previous type and the new reading.
        /// </summary>
        public enum EventType
        {
            None,
            Dispensing,
            Dispensed,
            DispensingFailed,
            Emptying,
            Emptied,
        }

        public class Status
        {
            public int EventId;
            /// <summary>
            /// Raw byte counters copied from reply data indexes 2 to 6. A Remain of 0xFF is read as
            /// emptying in progress.
            /// </summary>
            public byte Paid, Remain, Store, Stored, Unpaid;
            public EventType Type;

            public override string ToString()
            {
                return $"EventId: {EventId} Type: {Type} Remain: {Remain} Paid: {Paid} Unpaid: {Unpaid} Stored: {Stored} Store: {Store}";
            }

            /// <summary>
            /// Compares every field except Type, so two readings with the same counters match
            /// whatever type was derived for them.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = (Status)obj;

                return EventId == other.EventId && Remain == other.Remain && Paid == other.Paid && Unpaid == other.Unpaid && Stored == other.Stored && Store == other.Store;
            }

            /// <summary>
            /// XORs the same fields that Equals compares, so equal statuses hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return EventId ^ Remain ^ Paid ^ Unpaid ^ Stored ^ Store;
            }
        }

        private static Command<Payload, Response, NoteFloatCommandHeader, Header> command =
           new Command<Payload, Response, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.RequestNV11Status);

        public class Response : FrameCommandResponse<NoteFloatCommandHeader, Header>
        {
            public Status Status;

            public override void OnCommandSucceeded()
            {
                CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Status?.ToString() ?? "<no data>");
            }

            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<NoteFloatCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                if (Header != Header.Ack)
                {
                    return;
                }

                // The previous reading arrives through the payload object rather than the wire,
                // because the transition logic below needs it.
                var lastStatus = ((Payload)payload).LastStatus;

                // Data index 0 is not read; the counters come from indexes 1 to 6.
                var result = new Status
                {
                    EventId = responseFrame.Data[1],
                    Remain = responseFrame.Data[2],
                    Paid = responseFrame.Data[3],
                    Unpaid = responseFrame.Data[4],
                    Stored = responseFrame.Data[5],
                    Store = responseFrame.Data[6],
                };

                // An unchanged reading leaves Status null, so Execute returns null for it, just as
                // it does for a non-Ack reply.
                if (result.Equals(lastStatus))
                {
                    return;
                }

                // Derives the new type from the old type. Example: old type Dispensing with Remain
                // 0 and Unpaid 2 gives DispensingFailed, and with Unpaid 0 it gives Dispensed.
                // From an idle or finished state, Remain 0 leaves Type at its default of None.
                switch (lastStatus.Type)
                {

                    case EventType.None:
                    case EventType.Dispensed:
                    case EventType.DispensingFailed:
                    case EventType.Emptied:
                        // 0xFF is checked first because it is also greater than zero and would
                        // otherwise be taken as Dispensing.
                        if (result.Remain == 0xFF)
                        {
                            result.Type = EventType.Emptying;
                        }
                        else if (result.Remain > 0)
                        {
                            result.Type = EventType.Dispensing;
                        }
                        break;
                    case EventType.Dispensing:
                        if (result.Remain == 0)
                        {
                            if (result.Unpaid > 0)
                            {
                                result.Type = EventType.DispensingFailed;
                            }
                            else
                            {
                                result.Type = EventType.Dispensed;
                            }
                        }
                        else
                        {
                            result.Type = EventType.Dispensing;
                        }
                        break;
                    case EventType.Emptying:
                        if (result.Remain == 0)
                        {
                            result.Type = EventType.Emptied;
                        }
                        else
                        {
                            result.Type = EventType.Emptying;
                        }
                        break;
                    // All six EventType members have a case above, so this branch is reached only
                    // by values cast from outside the enum.
                    default:
                        result.Type = EventType.None;
                        break;
                }

                Status = result;
            }
        }

        /// <summary>
        /// Only carries LastStatus to the response handler. The bytes sent are always a single zero
        /// byte, and LastStatus itself is never transmitted.
        /// </summary>
        public class Payload : ICommandPayload
        {
            public Status LastStatus;

            public byte[] AsBytes()
            {
                return new byte[1];
            }
        }

        /// <summary>
        /// Pass the Status returned earlier, or an initial one, as lastStatus. A null return means
        /// nothing new was parsed.
        /// </summary>
        public static Status Execute(Status lastStatus, ICommandContext commandContext)
        {
            return command.Execute(commandContext, new Payload { LastStatus = lastStatus }).Status;
        }
    }

    public static class RequestCipher
    {
        private static Command<ByteBufferPayload, Response, NoteFloatCommandHeader, Header> command = 
            new Command<ByteBufferPayload, Response, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.RequestCipher);

        public class Response : FrameCommandResponse<NoteFloatCommandHeader, Header>
        {
            public byte[] Cipher;
            public override void OnCommandSucceeded()
            {
                CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Frame.ByteArrayToString(Cipher));
            }
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<NoteFloatCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // Stores the whole data array whatever the header, so a Nak reply's data is
                // returned as well.
                Cipher = responseFrame.Data;
            }
        }
        public static byte[] Execute(ICommandContext commandContext)
        {
            return command.Execute(commandContext, ByteBufferPayload.From(new byte[1])).Cipher;
        }
    }

    public static class RequestCurrentNoteFloatCount
    {
        private static Command<ByteBufferPayload, Response, NoteFloatCommandHeader, Header> command =
            new Command<ByteBufferPayload, Response, NoteFloatCommandHeader, Header>(NoteFloatCommandHeader.RequestCurrentNoteFloatCount);

        public class Response : FrameCommandResponse<NoteFloatCommandHeader, Header>
        {
            public byte Count;
            public override void OnCommandSucceeded()
            {
                CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, Count.ToString());
            }
            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<NoteFloatCommandHeader> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                if (Header != Header.Ack)
                {
                    return;
                }
                // The count is taken from data index 0, unlike the other note float readings,
                // which start at index 1.
                Count = responseFrame.Data[0];
            }
        }

        public static byte Execute(ICommandContext commandContext)
        {
            return command.Execute(commandContext, ByteBufferPayload.From(new byte[1])).Count;
        }
    }
}

namespace CCTalk.Commands.CoinAcceptor
{
    public static class ModifyCoinId
    {
        /// <summary>
        /// Header serves both as the command header type and as the response header type.
        /// </summary>
        private static Command<CommandPayload, FrameCommandResponse<Header>, Header, Header> command =
            new Command<CommandPayload, FrameCommandResponse<Header>, Header, Header>(Header.ModifyCoinID);

        public class CommandPayload : ICommandPayload
        {
            public byte CoinPosition;
            public CoinInfo CoinInfo;

            public byte[] AsBytes()
            {
                // The payload is the position byte followed by the coin identifier's ASCII bytes.
                // Encoding.ASCII replaces non-ASCII characters with '?'.
                return (new byte[] { CoinPosition }).Concat(Encoding.ASCII.GetBytes(CoinInfo.CoinId)).ToArray();
            }
        }

        public static bool Execute(byte coinPosition, CoinInfo coinInfo, ICommandContext commandContext)
        {
            var response = command.Execute(commandContext, new CommandPayload() { CoinPosition = coinPosition, CoinInfo = coinInfo });
            // True only when a reply arrived with an Ack header.
            return response.ReceivedResponse && (response.Header == Header.Ack);
        }
    }

    public static class RequestCoinId
    {
        private static Command<CommandPayload, Response, Header, Header> command =
            new Command<CommandPayload, Response, Header, Header>(Header.RequestCoinID);

        public class CommandPayload : ICommandPayload
        {
            public byte CoinPosition;

            public byte[] AsBytes()
            {
                return (new byte[] { CoinPosition });
            }
        }

        public class Response : FrameCommandResponse<Header>
        {
            public CoinInfo CoinInfo;

            public override void OnCommandSucceeded()
            {
                CommandObserverBlock.AddEntry(CommandObserverEntryType.CommandSucceeded, CoinInfo?.ToString() ?? "<no data>");
            }

            protected override void OnResponseReceived(LockedSerialPort port, ICommandContext context, CommandBase<Header> command, ICommandPayload payload, ResponseFrame<Header> responseFrame)
            {
                // An empty reply leaves CoinInfo null, so Execute returns null.
                if (responseFrame.Length == 0)
                {
                    return;
                }

                // The identifier is six ASCII characters: two for the country, three for the value
                // and one for the issue code. Example: "EU200A" gives country "EU", value 200 and
                // issue "A".
                var countryCode = Encoding.ASCII.GetString(responseFrame.Data, 0, 2);
                var value = Encoding.ASCII.GetString(responseFrame.Data, 2, 3);
                var issueCode = Encoding.ASCII.GetString(responseFrame.Data, 5, 1);

                // If the three value characters do not parse as an integer, the exception is
                // swallowed and CoinInfo stays null.
                try
                {
                    CoinInfo = new CoinInfo { CountryCode = countryCode, Value = int.Parse(value), IssueCode = issueCode };
                }
                catch
                {
                }

            }
        }

        public static CoinInfo Execute(byte coinPosition, ICommandContext commandContext)
        {
            // Returns null when the reply was empty or its value field did not parse.
            return command.Execute(commandContext, new CommandPayload() { CoinPosition = coinPosition }).CoinInfo;
        }
    }
}
