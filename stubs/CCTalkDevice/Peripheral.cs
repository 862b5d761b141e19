// Stand-in for one ccTalk peripheral (a device: coin acceptor, bill validator with escrow, or payout hopper)
// behind Bus. It checks each frame in its checksum type, answers [1][len][addr|crc-lo][header][data][checksum],
// and keeps the event counters and buffers that 229 / 159 / 166 report.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CCTalkDevice
{
    public partial class Peripheral
    {
        private const byte Ack = 0, Nak = 5;
        private readonly object sync = new object();
        private readonly List<byte[]> events = new List<byte[]>(); // most recent first, [result A, result B]
        private byte eventCounter;
        private byte? escrowPosition;
        private Timer payoutTimer;

        public Peripheral(byte address, string category, bool crc16 = false)
        {
            Address = address;
            Category = category;
            Crc16 = crc16;
        }

        public byte Address { get; set; }
        public string Category { get; }
        public bool Crc16 { get; }
        public string Manufacturer { get; set; } = "GVS";
        public string ProductCode { get; set; } = "STANDIN";
        public string BuildCode { get; set; } = "B1";
        public string SoftwareRevision { get; set; } = "1.0";
        public uint SerialNumber { get; set; } = 0x123456;
        public byte OptionFlags { get; set; }
        public byte[] CommsRevision { get; set; } = { 1, 4, 6 };
        public ushort InhibitStatus { get; set; } = 0xFFFF;     // bit n-1 set: position n enabled
        public bool MasterEnabled { get; set; } = true;         // false: master inhibit active
        public string[] MoneyIds { get; } = new string[17];     // coin ids "EU100A", bill ids "EU0005A", by position
        public byte[] ScalingFactor { get; set; } = { 100, 0, 2 };
        public byte[] Pin { get; set; } = { 1, 2, 3, 4 };
        public int HopperCoins { get; set; } = 100;
        public int PayoutIntervalMs { get; set; } = 100;
        public int ResetCount { get; private set; }
        public int EventPolls { get; private set; }
        public byte HopperEventCounter { get; private set; }
        public byte CoinsRemaining { get; private set; }
        public byte CoinsPaid { get; private set; }
        public byte CoinsUnpaid { get; private set; }

        // Coin acceptor: a coin of the given position passes the validator.
        public void InsertCoin(byte position)
        {
            if (!MasterEnabled || (InhibitStatus & (1 << (position - 1))) == 0)
                AddEvent(0, 2); // inhibited coin
            else
                AddEvent(position, 1);
        }

        // Coin acceptor: an error or reject code (result A = 0).
        public void RaiseError(byte code) => AddEvent(0, code);

        // Bill validator: a note of the given position is inserted; with escrow it is held until routed.
        public void InsertBill(byte position, bool escrow)
        {
            lock (sync)
            {
                if (!MasterEnabled)
                    AddEvent(0, 0);
                else if ((InhibitStatus & (1 << (position - 1))) == 0)
                    AddEvent(0, 4);
                else if (escrow)
                {
                    escrowPosition = position;
                    AddEvent(position, 1);
                }
                else
                    AddEvent(position, 0);
            }
        }

        private void AddEvent(byte a, byte b)
        {
            lock (sync)
            {
                eventCounter = (byte)(eventCounter == 255 ? 1 : eventCounter + 1);
                events.Insert(0, new[] { a, b });
                if (events.Count > 5)
                    events.RemoveAt(5);
            }
        }

        public static bool IsValid(byte[] frame, bool crc16)
        {
            if (!crc16)
                return frame.Aggregate(0, (s, b) => s + b) % 256 == 0;
            ushort crc = Crc(frame);
            return frame[2] == (byte)crc && frame[frame.Length - 1] == (byte)(crc >> 8);
        }

        // CRC-16/CCITT (polynomial 0x1021, initial 0) over destination, length, header and data.
        private static ushort Crc(byte[] frame)
        {
            var bytes = new[] { frame[0], frame[1] }.Concat(frame.Skip(3).Take(frame[1] + 1));
            int crc = 0;
            foreach (byte b in bytes)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ 0x1021 : crc << 1;
            }
            return (ushort)crc;
        }

        internal byte[] Reply(byte header, params byte[] data)
        {
            var frame = new byte[data.Length + 5];
            frame[0] = 1;
            frame[1] = (byte)data.Length;
            frame[2] = Address;
            frame[3] = header;
            data.CopyTo(frame, 4);
            if (Crc16)
            {
                ushort crc = Crc(frame);
                frame[2] = (byte)crc;
                frame[frame.Length - 1] = (byte)(crc >> 8);
            }
            else
                frame[frame.Length - 1] = (byte)(256 - frame.Take(frame.Length - 1).Sum(b => b) % 256);
            return frame;
        }

        private byte[] Ascii(string text) => Reply(Ack, Encoding.ASCII.GetBytes(text));

        internal byte[] Handle(byte[] frame)
        {
            if (!IsValid(frame, Crc16))
                return null; // a frame in another checksum type goes unanswered
            byte[] data = frame.Skip(4).Take(frame[1]).ToArray();
            lock (sync)
            {
                byte[] reply = Category == "SMART_HOPPER" ? HandleSmartHopper(frame[3], data)
                    : ProductCode == "NV11" ? HandleNoteFloat(frame[3], data) : null;
                if (reply != null)
                    return reply;
                switch (frame[3])
                {
                    case 254: return Reply(Ack);
                    case 245: return Ascii(Category);
                    case 246: return Ascii(Manufacturer);
                    case 244: return Ascii(ProductCode);
                    case 192: return Ascii(BuildCode);
                    case 241: return Ascii(SoftwareRevision);
                    case 242: return Reply(Ack, BitConverter.GetBytes(SerialNumber).Take(3).ToArray());
                    case 4: return Reply(Ack, CommsRevision);
                    case 213: return Reply(Ack, OptionFlags);
                    case 1:
                        ResetCount++;
                        eventCounter = 0;
                        events.Clear();
                        return Reply(Ack);
                    case 230: return Reply(Ack, BitConverter.GetBytes(InhibitStatus));
                    case 231:
                        InhibitStatus = BitConverter.ToUInt16(data, 0);
                        return Reply(Ack);
                    case 227: return Reply(Ack, (byte)(MasterEnabled ? 1 : 0));
                    case 228:
                        MasterEnabled = (data[0] & 1) != 0;
                        return Reply(Ack);
                    case 229:
                    case 159:
                        EventPolls++;
                        var buffered = new List<byte> { eventCounter };
                        for (int i = 0; i < 5; i++)
                            buffered.AddRange(i < events.Count ? events[i] : new byte[2]);
                        return Reply(Ack, buffered.ToArray());
                    case 184:
                    case 157:
                        string id = MoneyIds[data[0]] ?? new string('.', frame[3] == 184 ? 6 : 7);
                        return Ascii(id);
                    case 185:
                    case 158:
                        MoneyIds[data[0]] = Encoding.ASCII.GetString(data, 1, data.Length - 1);
                        return Reply(Ack);
                    case 156: return Reply(Ack, ScalingFactor);
                    case 154: return RouteBill(data[0]);
                    case 218: return Reply(data.SequenceEqual(Pin) ? Ack : Nak);
                    case 166: return Reply(Ack, HopperEventCounter, CoinsRemaining, CoinsPaid, CoinsUnpaid);
                    case 167: return Dispense(data);
                    case 172:
                        payoutTimer?.Dispose();
                        byte unpaid = CoinsRemaining;
                        CoinsUnpaid = unpaid;
                        CoinsRemaining = 0;
                        return Reply(Ack, unpaid);
                    default: return Reply(Nak);
                }
            }
        }

        private byte[] RouteBill(byte route)
        {
            if (escrowPosition == null)
                return Reply(Ack, 254); // escrow is empty
            if (route == 255)
                return Reply(Ack);
            byte position = escrowPosition.Value;
            escrowPosition = null;
            if (route == 0)
                AddEvent(0, 1); // bill returned from escrow
            else
                AddEvent(position, 0);
            return Reply(Ack);
        }

        private byte[] Dispense(byte[] data)
        {
            if (data.Length != 4 || !data.Take(3).SequenceEqual(BitConverter.GetBytes(SerialNumber).Take(3)))
                return Reply(Nak);
            HopperEventCounter = (byte)(HopperEventCounter == 255 ? 1 : HopperEventCounter + 1);
            CoinsRemaining = data[3];
            CoinsPaid = 0;
            CoinsUnpaid = 0;
            payoutTimer?.Dispose();
            payoutTimer = new Timer(_ => PayOneCoin(), null, PayoutIntervalMs, PayoutIntervalMs);
            return Reply(Ack, HopperEventCounter);
        }

        private void PayOneCoin()
        {
            lock (sync)
            {
                if (CoinsRemaining == 0 || HopperCoins == 0)
                    return; // done, or empty: the payout stalls
                HopperCoins--;
                CoinsRemaining--;
                CoinsPaid++;
            }
        }
    }
}
