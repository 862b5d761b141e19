using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CCTalk;
using CCTalk.Devices;
using CCTalkDevice;
using DryIoc;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Plugin.CCTalk;
using GarmeVan.Plugin.CCTalk.FeatureSets;
using GarmeVan.Tests.Modules;
using Newtonsoft.Json.Linq;
using Xunit;
using static GarmeVan.Tests.CCTalk.DeviceJobsTests;

namespace GarmeVan.Tests.PluginCCTalk
{
    // 021 jobs: the plug-in loaded by 006 Plugins from Plugins\ccTalk\plugin.json, its devices registered in 006 Devices
    // as the runtime's device host does, against stand-in ccTalk peripherals (stubs/CCTalkDevice).
    [Collection("ccTalk bus")]
    public class PluginJobsTests
    {
        private sealed class Host : IDisposable
        {
            private readonly ModulesHost host = new ModulesHost();
            public readonly IDevices Devices;
            public readonly IPlugins Plugins;
            public readonly IPlugin Plugin;

            public Host()
            {
                var folder = Path.Combine(Directory.GetCurrentDirectory(), "Plugins", "ccTalk");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "plugin.json"), new JObject { ["assemblyPath"] = typeof(global::GarmeVan.Plugin.CCTalk.CCTalkDevice).Assembly.Location }.ToString());
                host.Container.RegisterInstance<GarmeVan.Modules.Contracts.MessageHubs.IMessageHubs>(new GarmeVan.Modules.MessageHubs.MessageHubs(null));
                Devices = host.Module<IDevices, GarmeVan.Modules.Devices.Devices>();
                Plugins = host.Module<IPlugins, GarmeVan.Modules.Plugins.Plugins>();
                Plugin = Plugins.LoadPlugin(new GarmeVan.Configuration.PluginConfig { Name = "payment", Type = "ccTalk" });
            }

            public global::GarmeVan.Plugin.CCTalk.CCTalkDevice Register(byte comPort, byte address) => (global::GarmeVan.Plugin.CCTalk.CCTalkDevice)Devices.RegisterDevice(new DeviceRegistrationData
            {
                Name = "cash" + comPort, Type = "ccTalk", StartMode = DeviceStartMode.AutomaticAndFailOnError,
                Config = JObject.FromObject(new { ComPort = comPort, Address = address })
            });

            public void Dispose()
            {
                ((IDisposable)Devices).Dispose();
                ((IDisposable)Plugins).Dispose();
                host.Dispose();
            }
        }

        // The manifest's assembly is loaded, its plug-in made by the container and its device type known.
        [Fact]
        public void LoadsPlugin()
        {
            using (var host = new Host())
            {
                Assert.IsType<GarmeVan.Plugin.CCTalk.Plugin>(host.Plugin);
                Assert.Same(host.Plugin, host.Plugins.FindByType("ccTalk").Single());
                Assert.Contains("ccTalk", host.Devices.DeviceTypes);
            }
        }

        // The device on its configured port and address starts with its identity; no device there fails the start.
        [Fact]
        public void StartsDeviceAndReadsIdentity()
        {
            var peripheral = new Peripheral(2, "Bill Validator", crc16: true) { SerialNumber = 0x0A0B0C };
            using (new Bus(51, peripheral))
            using (var host = new Host())
            {
                var device = host.Register(51, 2);
                Assert.Equal(DeviceState.Started, device.State);
                Assert.Equal(new[] { "Bill Validator", "GVS", "STANDIN", "B1", "1.0" },
                    new[] { device.EquipmentCategory, device.ManufacturerId, device.ProductCode, device.BuildCode, device.SoftwareRevision });
                Assert.Equal(0x0A0B0Cu, device.SerialNumber);
                Assert.Equal(global::CCTalk.ChecksumType.Crc16, device.ChecksumType);
                Assert.Equal(2, device.Address);
                device.Reset();
                Assert.Equal(1, peripheral.ResetCount);
                var error = Assert.Throws<InvalidOperationException>(() => host.Register(52, 2));
                Assert.Contains("COM52", error.Message);
            }
        }

        // Coins credited and refused reach the RPC feature sets with the device first.
        [Fact]
        public void ReportsCoins()
        {
            var coins = new Peripheral(2, "Coin Acceptor") { InhibitStatus = 0x0001 };
            coins.MoneyIds[1] = "EU200A";
            using (new Bus(53, coins))
            using (var host = new Host())
            {
                var device = host.Register(53, 2);
                var seen = new List<string>();
                ((MoneyFeatureSet)device.GetFeatureSet(FeatureSet.Money)).Accepted += (d, m, v) => seen.Add($"{d.Name} {((CoinInfo)m).CoinId}={v}");
                var acceptor = (CoinAcceptorFeatureSet)device.GetFeatureSet(FeatureSet.CoinAcceptor);
                acceptor.MoneyError += (d, code) => seen.Add($"{d.Name} {code}");
                Assert.Equal("EU200A", acceptor.GetCoinInfo(1).CoinId);
                device.StartListening();
                WaitFor(() => coins.EventPolls > 1);
                coins.InsertCoin(1);
                coins.InsertCoin(2);
                WaitFor(() => seen.Count == 2);
                device.StopListening();
                Assert.Equal(new[] { "cash53 EU200A=200", "cash53 InhibitedCoin" }, seen);
            }
        }

        // A device stopped and started again polls its (cached) peripheral again.
        [Fact]
        public void RestartedDeviceStillPolls()
        {
            var coins = new Peripheral(2, "Coin Acceptor");
            coins.MoneyIds[1] = "EU100A";
            using (new Bus(54, coins))
            using (var host = new Host())
            {
                var device = host.Register(54, 2);
                device.Stop().Wait();
                device.Start().Wait();
                decimal credited = 0;
                ((MoneyFeatureSet)device.GetFeatureSet(FeatureSet.Money)).Accepted += (d, m, v) => credited = v;
                device.StartListening();
                WaitFor(() => coins.EventPolls > 1);
                coins.InsertCoin(1);
                WaitFor(() => credited == 100);
                device.StopListening();
            }
        }

        // A bill held in escrow is announced, accepted on request and credited; a refused bill is a bill event.
        [Fact]
        public void HoldsBillInEscrow()
        {
            var bills = new Peripheral(2, "Bill Validator") { InhibitStatus = 0x0001 };
            bills.MoneyIds[1] = "EU0005A";
            using (new Bus(55, bills))
            using (var host = new Host())
            {
                var device = host.Register(55, 2);
                var escrow = (EscrowFeatureSet)device.GetFeatureSet(FeatureSet.Escrow);
                decimal escrowed = 0, credited = 0;
                var events = new List<string>();
                escrow.Escrowed += (d, m, v) => escrowed = v;
                ((MoneyFeatureSet)device.GetFeatureSet(FeatureSet.Money)).Accepted += (d, m, v) => credited = v;
                ((BillValidatorFeatureSet)device.GetFeatureSet(FeatureSet.BillValidator)).MoneyEvent += (d, code, type) => events.Add($"{code} {type}");
                device.StartListening();
                WaitFor(() => bills.EventPolls > 1);
                bills.InsertBill(2, escrow: false);
                WaitFor(() => events.Count == 1);
                bills.InsertBill(1, escrow: true);
                WaitFor(() => escrowed == 5);
                Assert.Equal(5, escrow.EscrowedValue);
                Assert.Equal(0, credited);
                escrow.Accept();
                WaitFor(() => credited == 5);
                device.StopListening();
                Assert.Equal("InhibitedBillOnSerial " + BillValidatorEventType.Status, events[0]);
            }
        }

        // The coin inhibit mask and the master inhibit are set through the plug-in; the master change is announced.
        [Fact]
        public void SetsInhibits()
        {
            var coins = new Peripheral(2, "Coin Acceptor");
            using (new Bus(56, coins))
            using (var host = new Host())
            {
                var device = host.Register(56, 2);
                var inhibit = (InhibitFeatureSet)device.GetFeatureSet(FeatureSet.Inhibit);
                var master = (MasterInhibitFeatureSet)device.GetFeatureSet(FeatureSet.MasterInhibit);
                string announced = null;
                master.StatusChanged += (d, status) => announced = d.Name + " " + status;
                inhibit.InhibitStatus = 0x0005;
                master.MasterInhibitStatus = false;
                Assert.Equal(0x0005, coins.InhibitStatus);
                Assert.False(coins.MasterEnabled);
                Assert.False(master.MasterInhibitStatus);
                Assert.Equal("cash56 False", announced);
            }
        }

        // A hopper pays out with its progress reported, after its PIN; the emergency stop is accepted.
        [Fact]
        public void PaysOutCoins()
        {
            var hopperDevice = new Peripheral(3, "Payout");
            using (new Bus(57, hopperDevice))
            using (var host = new Host())
            {
                var device = host.Register(57, 3);
                var hopper = (HopperFeatureSet)device.GetFeatureSet(FeatureSet.Hopper);
                var updates = new List<string>();
                hopper.StatusUpdate += (d, id, remaining, paid, unpaid) => updates.Add($"{d.Name} {remaining}/{paid}/{unpaid}");
                ((PinCapableFeatureSet)device.GetFeatureSet(FeatureSet.Pin)).EnterPin(1, 2, 3, 4);
                device.StartListening();
                Assert.True(hopper.DispenseCoins(3));
                WaitFor(() => hopperDevice.CoinsPaid == 3);
                WaitFor(() => updates.LastOrDefault() == "cash57 0/3/0");
                ((EmergencyStopCapableFeatureSet)device.GetFeatureSet(FeatureSet.EmergencyStop)).Stop();
                device.StopListening();
                Assert.Equal(97, hopperDevice.HopperCoins);
            }
        }
    }
}
