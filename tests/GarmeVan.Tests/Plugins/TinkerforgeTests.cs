using System;
using System.Linq;
using System.Threading;
using Brickd;
using GarmeVan.Plugin.Tinkerforge;
using GarmeVan.Plugin.Tinkerforge.Devices;
using Tinkerforge;
using Xunit;
using TinkerforgePlugin = GarmeVan.Plugin.Tinkerforge.Plugin;

namespace GarmeVan.Tests.Plugins
{
    // 023 against the brickd stand-in on loopback, reached through stubs/Tinkerforge.
    public class TinkerforgeTests
    {
        private static BrickDaemon Daemon()
        {
            var brickd = new BrickDaemon();
            brickd.Add("T2", "0", 'b', BrickletTemperature.DEVICE_IDENTIFIER);
            brickd.Add("T1", "0", 'a', BrickletTemperature.DEVICE_IDENTIFIER);
            brickd.Add("L1", "0", 'c', BrickletRGBLED.DEVICE_IDENTIFIER);
            brickd.Add("S1", "0", 'd', BrickletRemoteSwitch.DEVICE_IDENTIFIER);
            brickd.Add("N1", "0", 'e', BrickletNFC.DEVICE_IDENTIFIER);
            return brickd;
        }

        private static TinkerforgePlugin Load(PluginHost host, BrickDaemon brickd, string secret = null)
            => host.Load<TinkerforgePlugin>("tf", "Tinkerforge", new { Host = "localhost", brickd.Port, Authentication = secret, EnumerationWaitPeriodInSeconds = 0.2 });

        private static T Wait<T>(Action<Action<T>> subscribe)
        {
            var done = new ManualResetEventSlim();
            var value = default(T);
            subscribe(v => { value = v; done.Set(); });
            Assert.True(done.Wait(5000), "no event");
            return value;
        }

        // connected, (a refused secret only logged), the bricklets are enumerated ordered by position.
        [Fact]
        public void ConnectsAndEnumerates()
        {
            using (var brickd = Daemon())
            using (var host = new PluginHost())
            {
                brickd.Secret = "right";
                var plugin = Load(host, brickd, "wrong");
                Assert.Equal(new[] { "T1", "T2", "L1", "S1", "N1" }, plugin.EnumeratedDevices.Select(d => d.Uid));
                Assert.Equal((DeviceType)BrickletTemperature.DEVICE_IDENTIFIER, plugin.EnumeratedDevices[0].DeviceType);
                Assert.Equal('a', plugin.EnumeratedDevices[0].Position);
            }
        }

        // a device takes the bricklet of its type or position; its callback becomes the event and sensor data.
        [Fact]
        public void TemperatureDeviceReportsChanges()
        {
            using (var brickd = Daemon())
            using (var host = new PluginHost())
            {
                Load(host, brickd);
                var first = host.Register<Temperature>("t1", "Tinkerforge.Temperature", new { });
                var second = host.Register<Temperature>("t2", "Tinkerforge.Temperature", new { Position = 'b' });
                Assert.Equal(new[] { "T1", "T2" }, new[] { first.Uid, second.Uid });
                Assert.Equal(BrickletTemperature.DEVICE_IDENTIFIER, (int)first.Identity.DeviceType);
                var changed = 0;
                first.TemperatureChanged += t => changed = t;
                Assert.Equal(2150, Wait<TemperatureSensorData>(set => { first.DataGenerated += (_, d) => set(d); brickd.SetValue("T1", "Temperature", (short)2150); }).Temperature);
                Assert.Equal(2150, changed);
                Assert.Equal(2150, first.TemperatureValue);
                first.Stop().Wait(5000);
                Assert.Equal(0, (int)brickd.GetValue("T1", "TemperatureCallbackPeriod")[0]);
            }
        }

        // actuators: the LED colour set is the one read back; a switching request ends in SwitchingDone.
        [Fact]
        public void ActuatorsSetAndReport()
        {
            using (var brickd = Daemon())
            using (var host = new PluginHost())
            {
                Load(host, brickd);
                var led = host.Register<RGBLED>("led", "Tinkerforge.RGBLED", new { });
                led.Color = new ColorRGB(10, 20, 30);
                Assert.Equal(new[] { 10, 20, 30 }, brickd.GetValue("L1", "RGBValue").Select(v => (int)v));
                Assert.Equal(20, led.Color.G);
                var remote = host.Register<RemoteSwitch>("switch", "Tinkerforge.RemoteSwitch", new { });
                remote.SwitchSocketA(1, 2, 1);
                Assert.Equal(new[] { 1, 2, 1 }, brickd.GetValue("S1", "SwitchSocketA").Select(v => (int)v));
                Assert.True(Wait<bool>(set => { remote.SwitchingDone += () => set(true); brickd.Raise("S1", "SwitchingDone"); }));
            }
        }

        // the NFC reader's state callback becomes its state event; the tag id is read from the reader.
        [Fact]
        public void NfcReaderReportsState()
        {
            using (var brickd = Daemon())
            using (var host = new PluginHost())
            {
                Load(host, brickd);
                var nfc = host.Register<NFC>("nfc", "Tinkerforge.NFC", new { });
                brickd.SetValue("N1", "ReaderTagID", (byte)2, new byte[] { 4, 161 });
                var state = Wait<NFCState>(set => { nfc.ReaderStateChanged += s => set(s); brickd.Raise("N1", "ReaderStateChanged", 130, true); });
                Assert.Equal(130, state.State);
                Assert.True(state.Idle);
                Assert.Equal(new byte[] { 4, 161 }, nfc.ReaderTagID.TagID);
            }
        }

        // the air quality device takes its bricklet on start; its temperature callback becomes the event.
        [Fact]
        public void AirQualityDeviceReportsTemperature()
        {
            using (var brickd = Daemon())
            using (var host = new PluginHost())
            {
                brickd.Add("Q1", "0", 'f', BrickletAirQuality.DEVICE_IDENTIFIER);
                Load(host, brickd);
                var air = host.Register<AirQuality>("air", "Tinkerforge.AirQuality", new { });
                Assert.Equal(2300, Wait<int>(set => { air.TemperatureChanged += t => set(t); brickd.Raise("Q1", "Temperature", 2300); }));
            }
        }

        // a device with a configured uid starts again after a stop, on the same bricklet.
        [Fact]
        public void DeviceWithUidStartsAgainAfterStop()
        {
            using (var brickd = Daemon())
            using (var host = new PluginHost())
            {
                Load(host, brickd);
                var device = host.Register<Temperature>("t2", "Tinkerforge.Temperature", new { Uid = "T2" });
                device.Stop().Wait(5000);
                Assert.True(device.Start().Wait(5000));
                Assert.Equal("T2", device.Identity.Uid);
            }
        }
    }
}
