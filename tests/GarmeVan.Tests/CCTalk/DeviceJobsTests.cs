using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CCTalk;
using CCTalk.Devices;
using CCTalk.FeatureSets;
using CCTalk.Commands.SmartHopper;
using CCTalkDevice;
using Xunit;

namespace GarmeVan.Tests.CCTalk
{
    // The 015 jobs against stand-in ccTalk peripherals on a pseudo-terminal (stubs/CCTalkDevice).
    [Collection("ccTalk bus")]
    public class DeviceJobsTests
    {
        internal static Device Find(byte comPort, byte address, DeviceDetector detector)
        {
            var found = detector.Detect(new DeviceDetectionSettings { ComPort = comPort, Address = address });
            return Assert.Single(found.Devices);
        }

        internal static void WaitFor(Func<bool> condition, int ms = 3000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(ms);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(20);
            Assert.True(condition());
        }

        // Without an address the port is address-polled; the category filter picks the hopper.
        [Fact]
        public void DetectsDevicesOnPort()
        {
            using (new Bus(21, new Peripheral(2, "Coin Acceptor"), new Peripheral(3, "Payout")))
            using (var detector = new DeviceDetector())
            {
                var all = detector.Detect(new DeviceDetectionSettings { ComPort = 21 });
                Assert.Equal(new byte[] { 2, 3 }, all.Devices.Select(d => d.Address).OrderBy(a => a));
                var hoppers = detector.Detect(new DeviceDetectionSettings { ComPort = 21, EquipmentCategory = "Payout" });
                Assert.Equal(3, Assert.Single(hoppers.Devices).Address);
            }
        }

        // Identity of a device found by address, in the CRC-16 checksum it answers in.
        [Fact]
        public void ReadsIdentity()
        {
            var peripheral = new Peripheral(2, "Bill Validator", crc16: true) { SerialNumber = 0x0A0B0C };
            using (new Bus(22, peripheral))
            using (var detector = new DeviceDetector())
            {
                var device = Find(22, 2, detector);
                Assert.Equal(ChecksumType.Crc16, device.ChecksumType);
                Assert.Equal("Bill Validator", device.EquipmentCategory);
                Assert.Equal(new[] { "GVS", "STANDIN", "B1", "1.0" }, new[] { device.ManufacturerId, device.ProductCode, device.BuildCode, device.SoftwareRevision });
                Assert.Equal(0x0A0B0Cu, device.SerialNumber);
                Assert.Equal(4, device.CommsRevision.Major);
                device.ResetDevice();
                Assert.Equal(1, peripheral.ResetCount);
            }
        }

        // Feature sets by category, and Start() polls the event buffer until Stop().
        [Fact]
        public void AddsFeatureSetsAndPolls()
        {
            var coins = new Peripheral(2, "Coin Acceptor");
            using (new Bus(23, coins, new Peripheral(3, "Payout")))
            using (var detector = new DeviceDetector())
            {
                var acceptor = Find(23, 2, detector);
                var hopper = Find(23, 3, detector);
                Assert.True(acceptor.AddFeatureSets());
                Assert.True(hopper.AddFeatureSets());
                Assert.NotNull(acceptor.GetFeatureSet<CoinAcceptorFeatureSet>());
                Assert.Null(acceptor.GetFeatureSet<HopperFeatureSet>());
                Assert.NotNull(hopper.GetFeatureSet<HopperFeatureSet>());
                Assert.NotNull(hopper.GetFeatureSet<EmergencyStopCapableFeatureSet>());
                coins.MoneyIds[1] = "EU100A";
                var accepted = 0;
                acceptor.GetFeatureSet<MoneyFeatureSet>().Accepted += (s, m, v) => accepted++;
                acceptor.Start();
                WaitFor(() => coins.EventPolls > 0);
                coins.InsertCoin(1);
                WaitFor(() => accepted == 1);
                acceptor.Stop();
                coins.InsertCoin(1);
                Thread.Sleep(500);
                Assert.Equal(1, accepted);
            }
        }

        // Coins credited with their coin id, errors reported, coin ids read and written.
        [Fact]
        public void ReportsCoins()
        {
            var coins = new Peripheral(2, "Coin Acceptor") { InhibitStatus = 0x0001 };
            coins.MoneyIds[1] = "EU200A";
            using (new Bus(24, coins))
            using (var detector = new DeviceDetector())
            {
                var device = Find(24, 2, detector);
                device.AddFeatureSets();
                var acceptor = device.GetFeatureSet<CoinAcceptorFeatureSet>();
                var seen = new List<string>();
                device.GetFeatureSet<MoneyFeatureSet>().Accepted += (s, m, v) => seen.Add($"{((CoinInfo)m).CoinId}={v}");
                acceptor.MoneyError += (s, code) => seen.Add(code.ToString());
                Assert.True(acceptor.SetCoinInfo(2, new CoinInfo { CountryCode = "EU", Value = 50, IssueCode = "A" }));
                Assert.Equal("EU050A", acceptor.GetCoinInfo(2).CoinId);
                device.Start();
                WaitFor(() => coins.EventPolls > 0);
                coins.InsertCoin(1);
                coins.InsertCoin(2); // inhibited
                WaitFor(() => seen.Count == 2);
                device.Stop();
                Assert.Equal(new[] { "EU200A=200", "InhibitedCoin" }, seen);
            }
        }

        // A bill held in escrow, accepted on request (route 154), then credited.
        [Fact]
        public void HoldsBillInEscrowAndCreditsIt()
        {
            var bills = new Peripheral(2, "Bill Validator");
            bills.MoneyIds[1] = "EU0005A";
            using (new Bus(25, bills))
            using (var detector = new DeviceDetector())
            {
                var device = Find(25, 2, detector);
                device.AddFeatureSets();
                var escrow = device.GetFeatureSet<EscrowFeatureSet>();
                decimal escrowed = 0, credited = 0;
                escrow.Escrowed += (s, m, v) => escrowed = v;
                device.GetFeatureSet<MoneyFeatureSet>().Accepted += (s, m, v) => credited = v;
                Assert.Equal(1.00m, device.GetFeatureSet<BillValidatorFeatureSet>().GetCountryScalingFactor("EU"));
                device.Start();
                WaitFor(() => bills.EventPolls > 0);
                bills.InsertBill(1, escrow: true);
                WaitFor(() => escrowed == 5);
                Assert.Equal(0, credited);
                escrow.Accept();
                WaitFor(() => credited == 5);
                device.Stop();
            }
        }

        // Coin inhibit mask and master inhibit reach the device; the master change is announced.
        [Fact]
        public void SetsInhibits()
        {
            var coins = new Peripheral(2, "Coin Acceptor");
            using (new Bus(26, coins))
            using (var detector = new DeviceDetector())
            {
                var device = Find(26, 2, detector);
                device.AddFeatureSets();
                var inhibit = device.GetFeatureSet<InhibitFeatureSet>();
                var master = device.GetFeatureSet<MasterInhibitFeatureSet>();
                bool? announced = null;
                master.StatusChanged += (s, status) => announced = status;
                inhibit.InhibitStatus = 0x0005;
                master.MasterInhibitStatus = false;
                Assert.Equal(0x0005, coins.InhibitStatus);
                Assert.Equal(0x0005, inhibit.InhibitStatus);
                Assert.False(coins.MasterEnabled);
                Assert.False(master.MasterInhibitStatus);
                Assert.False(announced);
            }
        }

        // A payout with the serial number as security bytes, its progress, PIN and emergency stop.
        [Fact]
        public void PaysOutCoins()
        {
            var hopperDevice = new Peripheral(3, "Payout");
            using (new Bus(27, hopperDevice))
            using (var detector = new DeviceDetector())
            {
                var device = Find(27, 3, detector);
                device.AddFeatureSets();
                var hopper = device.GetFeatureSet<HopperFeatureSet>();
                var updates = new List<string>();
                hopper.StatusUpdate += (s, counter, remaining, paid, unpaid) => updates.Add($"{remaining}/{paid}/{unpaid}");
                hopper.DispenseIdleTimeOut = TimeSpan.FromSeconds(1);
                var timeouts = 0;
                hopper.DispenseTimeout += s => timeouts++;
                Assert.True(device.GetFeatureSet<PinCapableFeatureSet>().EnterPin(1, 2, 3, 4));
                Assert.False(device.GetFeatureSet<PinCapableFeatureSet>().EnterPin(9, 9, 9, 9));
                device.Start();
                Assert.True(hopper.DispenseCoins(3));
                WaitFor(() => hopperDevice.CoinsPaid == 3);
                Assert.Equal(97, hopperDevice.HopperCoins);
                Assert.Equal(0, device.GetFeatureSet<EmergencyStopCapableFeatureSet>().EmergencyStop());
                Thread.Sleep(1500);
                device.Stop();
                Assert.Equal("0/3/0", updates.Last());
                Assert.Equal(0, timeouts);
            }
        }

        // A smart hopper filled, paid out by amount and by denomination, then emptied, with its status events.
        [Fact]
        public void SmartHopperPaysAndEmpties()
        {
            var smart = new Peripheral(4, "SMART_HOPPER");
            smart.Denominations.Add((100, "EUR", 0, 0));
            smart.Denominations.Add((200, "EUR", 0, 0));
            using (new Bus(28, smart))
            using (var detector = new DeviceDetector())
            {
                var device = Find(28, 4, detector);
                device.AddFeatureSets();
                var hopper = device.GetFeatureSet<SmartHopperFeatureSet>();
                var seen = new List<string>();
                hopper.Dispensed += s => seen.Add("dispensed " + ((RequestStatus.CurrencyStatus)s).Currencies[0].Value);
                hopper.Emptied += s => seen.Add("emptied " + ((RequestStatus.CurrencyStatus)s).Currencies[0].Value);
                var euro = new MoneyInfoBase { Value = 100, CountryCode = "EUR" };
                var twoEuro = new MoneyInfoBase { Value = 200, CountryCode = "EUR" };
                Assert.True(hopper.AddDenomination(euro, 5));
                Assert.True(hopper.AddDenomination(twoEuro, 2));
                Assert.Equal(new short[] { 5, 2 }, hopper.GetStoredMoney().Select(m => m.Amount));
                device.Start();
                Assert.True(hopper.Payout(new MoneyInfoBase { Value = 500, CountryCode = "EUR" }));
                WaitFor(() => seen.Count == 1);
                Assert.Equal(4, hopper.GetDenomination(euro));
                Assert.Equal(PayByDenomination.Status.Ok, hopper.Payout(new[] { new PayByDenomination.Denomination { Amount = 3, Money = euro } }));
                WaitFor(() => seen.Count == 2);
                Assert.True(hopper.Empty());
                WaitFor(() => seen.Count == 3);
                device.Stop();
                Assert.Equal(new[] { "dispensed 500", "dispensed 300", "emptied 100" }, seen);
            }
        }

        // An NV11 note float dispenses from its float and empties the rest to the cashbox. Its notes move slower
        // than one event-poll cycle (200 ms plus 50 ms per command): Dispensed/Emptied follow only a seen Dispensing/Emptying.
        [Fact]
        public void NoteFloatDispensesAndEmpties()
        {
            var nv11 = new Peripheral(5, "Bill Validator") { Manufacturer = "ITL", ProductCode = "NV11", FloatNotes = 4, PayoutIntervalMs = 400 };
            using (new Bus(29, nv11))
            using (var detector = new DeviceDetector())
            {
                var device = Find(29, 5, detector);
                device.AddFeatureSets();
                var noteFloat = device.GetFeatureSet<NoteFloatFeatureSet>();
                var seen = new List<string>();
                noteFloat.Dispensed += (s, paid) => seen.Add("dispensed " + paid);
                noteFloat.Emptied += (s, stored) => seen.Add("emptied " + stored);
                noteFloat.SetPayoutDenominationChannel(3);
                Assert.Equal(3, noteFloat.GetPayoutDenominationChannel());
                device.Start();
                Assert.True(noteFloat.Dispense(2));
                WaitFor(() => seen.Count == 1);
                Assert.Equal(2, noteFloat.GetCurrentCount());
                Assert.True(noteFloat.EmptyToCashbox());
                WaitFor(() => seen.Count == 2);
                device.Stop();
                Assert.Equal(new[] { "dispensed 2", "emptied 0" }, seen);
            }
        }
    }
}
