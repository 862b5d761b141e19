using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using CCTalk;
using CCTalk.Devices;
using CCTalk.FeatureSets;
using CCTalkDevice;
using Xunit;
using static GarmeVan.Tests.CCTalk.DeviceJobsTests;

namespace GarmeVan.Tests.CCTalk
{
    [Collection("ccTalk bus")]
    public class FaultTests
    {
        [Fact]
        public void Checksums()
        {
            Assert.Equal(0x31C3u, ChecksumHelper.CalcCrc16(Encoding.ASCII.GetBytes("123456789"), 9) & 0xFFFF);
            Assert.Equal(255, ChecksumHelper.CalcAddition8(new byte[] { 2, 0, 1, 254 }, 4)); // simple poll to 2
        }

        // Mono names ports /dev/tty*: discovery must not throw, and an absent port gives no device.
        [Fact]
        public void AbsentPortGivesNoDevice()
        {
            Assert.DoesNotContain(LockableSerialPort.AvailableComPorts, p => p == 98);
            using (var detector = new DeviceDetector())
            {
                Assert.Empty(detector.Detect(new DeviceDetectionSettings { ComPort = 98 }).Devices);
                Assert.Empty(detector.Detect(new DeviceDetectionSettings { ComPort = 98, Address = 2 }).Devices);
                Assert.DoesNotContain(detector.Detect(new DeviceDetectionSettings()).Devices, d => d.Port.ComPort == 98);
            }
        }

        // Single-wire bus: the master's own bytes come back before each answer.
        [Fact]
        public void DetectsEchoingBus()
        {
            using (new Bus(31, new Peripheral(2, "Coin Acceptor")) { Echo = true })
            using (var detector = new DeviceDetector())
            {
                var result = detector.Detect(new DeviceDetectionSettings { ComPort = 31 });
                Assert.True(result.PortDetectionResult.IsEcho);
                Assert.Equal("Coin Acceptor", Assert.Single(result.Devices).EquipmentCategory);
            }
        }

        // Two devices answer the address poll with one address: re-addressed at random until each is unique.
        [Fact]
        public void ResolvesAddressCollision()
        {
            using (new Bus(35, new Peripheral(2, "Coin Acceptor"), new Peripheral(2, "Payout")))
            using (var detector = new DeviceDetector { ResolveAddressCollisions = true })
            {
                var devices = detector.Detect(new DeviceDetectionSettings { ComPort = 35 }).Devices;
                Assert.Equal(new[] { "Coin Acceptor", "Payout" }, devices.Select(d => d.EquipmentCategory).OrderBy(c => c));
            }
        }

        // 159: a bill returned from escrow, a bill stacked without escrow, a bill under master inhibit.
        [Fact]
        public void MapsBillEvents()
        {
            var bills = new Peripheral(2, "Bill Validator");
            bills.MoneyIds[1] = "EU0010A";
            using (new Bus(32, bills))
            using (var detector = new DeviceDetector())
            {
                var device = Find(32, 2, detector);
                device.AddFeatureSets();
                var seen = new List<string>();
                device.GetFeatureSet<BillValidatorFeatureSet>().MoneyEvent += (s, code, type) => seen.Add($"{code}:{type}");
                device.GetFeatureSet<MoneyFeatureSet>().Accepted += (s, m, v) => seen.Add($"credit {v}");
                var escrow = device.GetFeatureSet<EscrowFeatureSet>();
                escrow.Escrowed += (s, m, v) => seen.Add($"escrow {v}");
                escrow.Cleared += (s, m, v) => seen.Add($"cleared {v}");
                device.Start();
                WaitFor(() => bills.EventPolls > 0);
                bills.InsertBill(1, escrow: true);
                WaitFor(() => seen.Count == 1);
                escrow.Reject();
                WaitFor(() => seen.Count == 3);
                bills.InsertBill(1, escrow: false);
                bills.MasterEnabled = false;
                bills.InsertBill(1, escrow: false);
                WaitFor(() => seen.Count == 5);
                device.Stop();
                Assert.Equal(new[] { "escrow 10", "cleared 10", "BillReturnedFromEscrow:Status", "credit 10", "MasterInhibitActive:Status" }, seen);
            }
        }

        // 229: more than five events between two polls: the lost ones are reported as alarms.
        [Fact]
        public void ReportsLostCoinEvents()
        {
            var coins = new Peripheral(2, "Coin Acceptor");
            coins.MoneyIds[1] = "EU100A";
            using (new Bus(33, coins))
            using (var detector = new DeviceDetector())
            {
                var device = Find(33, 2, detector);
                device.AddFeatureSets();
                var seen = new List<string>();
                device.GetFeatureSet<MoneyFeatureSet>().Accepted += (s, m, v) => seen.Add("coin");
                device.GetFeatureSet<CoinAcceptorFeatureSet>().MoneyError += (s, code) => seen.Add(code.ToString());
                device.Start();
                WaitFor(() => coins.EventPolls > 0);
                device.Stop();
                for (int i = 0; i < 7; i++)
                    coins.InsertCoin(1);
                device.Start();
                WaitFor(() => seen.Count == 7);
                device.Stop();
                Assert.Equal(Enumerable.Repeat("UnspecifiedAlarmCode", 2).Concat(Enumerable.Repeat("coin", 5)), seen);
            }
        }

        // 229: error code 138 is inhibited coin 11, 159 inhibited coin 32.
        [Fact]
        public void NamesInhibitedCoinErrors()
        {
            var coins = new Peripheral(2, "Coin Acceptor");
            coins.MoneyIds[11] = "EU050A";
            using (new Bus(36, coins))
            using (var detector = new DeviceDetector())
            {
                var device = Find(36, 2, detector);
                device.AddFeatureSets();
                var seen = new List<string>();
                device.GetFeatureSet<CoinAcceptorFeatureSet>().MoneyError += (s, code) => seen.Add(code.ToString());
                device.Start();
                WaitFor(() => coins.EventPolls > 0);
                device.Stop();
                coins.RaiseError(138);
                coins.RaiseError(159);
                device.Start();
                WaitFor(() => seen.Count == 2);
                device.Stop();
                Assert.Equal(new[] { "InhibitedCoin11", "InhibitedCoin32" }, seen);
            }
        }

        // A hopper that stops paying: time-out, then emergency stop leaves the rest unpaid.
        [Fact]
        public void StalledPayoutTimesOut()
        {
            var hopperDevice = new Peripheral(3, "Payout") { HopperCoins = 1 };
            using (new Bus(34, hopperDevice))
            using (var detector = new DeviceDetector())
            {
                var device = Find(34, 3, detector);
                device.AddFeatureSets();
                var hopper = device.GetFeatureSet<HopperFeatureSet>();
                hopper.DispenseIdleTimeOut = TimeSpan.FromSeconds(1);
                var timeouts = 0;
                hopper.DispenseTimeout += s => timeouts++;
                device.Start();
                Assert.True(hopper.DispenseCoins(3));
                WaitFor(() => timeouts == 1);
                device.Stop();
                Assert.Equal(1, hopperDevice.CoinsPaid);
                Assert.Equal(2, hopperDevice.CoinsUnpaid);
            }
        }
    }
}
