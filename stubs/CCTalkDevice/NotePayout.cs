// Stand-in for the payout side of ccTalk peripherals (a device): a smart hopper (category "SMART_HOPPER":
// denominations with counts and routes, payouts and emptying reported through its status queue) and an
// NV11 note float (product "NV11": notes stored for payout, dispensed or emptied one per tick).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace CCTalkDevice
{
    public partial class Peripheral
    {
        private readonly List<byte[]> smartStatuses = new List<byte[]>();
        private Timer noteTimer;

        // Smart hopper: value and 3-letter country code of each denomination it knows, with count and route (0 payout, 1 cashbox).
        public List<(int Value, string Country, short Count, byte Route)> Denominations { get; } = new List<(int, string, short, byte)>();

        // NV11: notes in the float, payout channel, and the status the device reports (event id, remain, paid, unpaid, stored, store).
        public byte FloatNotes { get; set; }
        public byte PayoutChannel { get; set; } = 1;
        public byte[] NoteFloatStatus { get; } = new byte[6];

        private static byte[] Money(int value, string country) => BitConverter.GetBytes(value).Concat(Encoding.ASCII.GetBytes(country)).ToArray();

        private int FindDenomination(byte[] data, int valueAt, int countryAt)
        {
            int value = BitConverter.ToInt32(data, valueAt);
            string country = Encoding.ASCII.GetString(data, countryAt, 3);
            return Denominations.FindIndex(d => d.Value == value && d.Country == country);
        }

        private void QueueCurrencyStatus(byte statusEvent, int value, string country) =>
            smartStatuses.Add(new byte[] { statusEvent, 1 }.Concat(Money(value, country)).ToArray());

        private byte[] HandleSmartHopper(byte header, byte[] data)
        {
            int index;
            switch (header)
            {
                case 46:
                    return Reply(Ack, new[] { (byte)Denominations.Count }.Concat(Denominations.SelectMany(d => Money(d.Value, d.Country))).ToArray());
                case 42:
                    index = FindDenomination(data, 0, 4);
                    return index < 0 ? Reply(Nak) : Reply(Ack, BitConverter.GetBytes(Denominations[index].Count));
                case 38:
                    index = FindDenomination(data, 0, 4);
                    return index < 0 ? Reply(Nak) : Reply(Ack, Denominations[index].Route);
                case 43:
                    index = FindDenomination(data, 0, 6);
                    if (index < 0)
                        return Reply(Nak);
                    var d43 = Denominations[index];
                    Denominations[index] = (d43.Value, d43.Country, (short)(d43.Count + BitConverter.ToInt16(data, 4)), d43.Route);
                    return Reply(Ack);
                case 39:
                    return PayAmount(BitConverter.ToInt32(data, 0), Encoding.ASCII.GetString(data, 4, 3));
                case 44:
                    var wanted = new List<(int Index, short Amount)>();
                    for (int i = 0; i < data[0]; i++)
                        wanted.Add((FindDenomination(data, 3 + 13 * i, 7 + 13 * i), BitConverter.ToInt16(data, 1 + 13 * i)));
                    if (wanted.Any(w => w.Index < 0 || Denominations[w.Index].Count < w.Amount))
                        return Reply(Nak, 1); // not enough value in device
                    return Pay(wanted);
                case 51:
                    int emptied = Denominations.Sum(d => d.Value * d.Count);
                    string country = Denominations.Select(d => d.Country).FirstOrDefault() ?? "...";
                    for (int i = 0; i < Denominations.Count; i++)
                        Denominations[i] = (Denominations[i].Value, Denominations[i].Country, 0, Denominations[i].Route);
                    QueueCurrencyStatus(39, emptied, country);
                    QueueCurrencyStatus(40, emptied, country);
                    return Reply(Ack);
                case 47:
                    var statuses = smartStatuses.Count == 0 ? new byte[1] : smartStatuses.SelectMany(s => s).ToArray();
                    smartStatuses.Clear();
                    return Reply(Ack, statuses);
                default:
                    return null;
            }
        }

        // Pays a value from the largest payout denominations down; a value it cannot make exactly is refused.
        private byte[] PayAmount(int value, string country)
        {
            var wanted = new List<(int Index, short Amount)>();
            int rest = value;
            foreach (var index in Enumerable.Range(0, Denominations.Count).Where(i => Denominations[i].Country == country && Denominations[i].Route == 0).OrderByDescending(i => Denominations[i].Value))
            {
                short take = (short)Math.Min(Denominations[index].Count, rest / Denominations[index].Value);
                if (take > 0)
                    wanted.Add((index, take));
                rest -= take * Denominations[index].Value;
            }
            return rest != 0 ? Reply(Nak, 2) : Pay(wanted); // cannot pay exact amount
        }

        private byte[] Pay(List<(int Index, short Amount)> wanted)
        {
            int value = wanted.Sum(w => Denominations[w.Index].Value * w.Amount);
            string country = wanted.Select(w => Denominations[w.Index].Country).FirstOrDefault() ?? "...";
            foreach (var w in wanted)
                Denominations[w.Index] = (Denominations[w.Index].Value, Denominations[w.Index].Country, (short)(Denominations[w.Index].Count - w.Amount), Denominations[w.Index].Route);
            QueueCurrencyStatus(1, value, country);
            QueueCurrencyStatus(2, value, country);
            return Reply(Ack);
        }

        private byte[] HandleNoteFloat(byte header, byte[] data)
        {
            switch (header)
            {
                case 22: case 27: case 91: return Reply(Ack);
                case 23: return Reply(Ack, BitConverter.GetBytes(SerialNumber).Concat(BitConverter.GetBytes(SerialNumber)).ToArray());
                case 24: return Reply(Ack, 0, PayoutChannel);
                case 32:
                    PayoutChannel = data[1];
                    return Reply(Ack);
                case 36: return Reply(Ack, FloatNotes);
                case 29: return Reply(Ack, new byte[] { 0 }.Concat(NoteFloatStatus).ToArray());
                case 28: return StartNoteFloat(data[data.Length - 1], false);
                case 31: return StartNoteFloat(0xFF, true);
                default: return null;
            }
        }

        // Dispenses (or empties to the cashbox) one note per payout tick; notes it lacks stay unpaid.
        private byte[] StartNoteFloat(byte count, bool empty)
        {
            NoteFloatStatus[0]++;
            NoteFloatStatus[1] = count;
            NoteFloatStatus[2] = NoteFloatStatus[3] = NoteFloatStatus[5] = 0;
            NoteFloatStatus[4] = FloatNotes;
            noteTimer?.Dispose();
            noteTimer = new Timer(_ =>
            {
                lock (sync)
                {
                    if (NoteFloatStatus[1] == 0)
                        return;
                    if (FloatNotes == 0)
                    {
                        if (!empty)
                            NoteFloatStatus[3] = NoteFloatStatus[1];
                        NoteFloatStatus[1] = 0;
                    }
                    else
                    {
                        FloatNotes--;
                        NoteFloatStatus[4] = FloatNotes;
                        if (empty)
                            NoteFloatStatus[5]++;
                        else
                        {
                            NoteFloatStatus[1]--;
                            NoteFloatStatus[2]++;
                        }
                    }
                }
            }, null, PayoutIntervalMs, PayoutIntervalMs);
            return Reply(Ack);
        }
    }
}
