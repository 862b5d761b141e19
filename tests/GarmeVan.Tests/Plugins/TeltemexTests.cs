using System;
using System.IO;
using System.Linq;
using System.Threading;
using DryIoc;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Contracts.Plugins;
using GarmeVan.Plugin.Teltemex;
using TeltemexPlugin = GarmeVan.Plugin.Teltemex.Plugin;
using GarmeVan.Plugin.Teltemex.Devices;
using GarmeVan.Tests.Modules;
using Newtonsoft.Json.Linq;
using TeltemexBus;
using Xunit;

namespace GarmeVan.Tests.Plugins
{
    /// <summary>
    /// The runtime's device modules (006 Devices, Plugins) with the plug-ins loaded from Plugins/&lt;dir&gt;/plugin.json; the
    /// Teltemex bus is the stand-in on a pseudo-terminal linked as COMn (the test host preloads the modem-control shim).
    /// Each shipped manifest is laid out in the working directory with its assembly path pointing at the copy of the
    /// plug-in these tests have loaded (a second copy would give other types).
    /// </summary>
    internal sealed class PluginHost : IDisposable
    {
        static PluginHost()
        {
            foreach (var plugin in new[] { typeof(GarmeVan.Plugin.Teltemex.Plugin), typeof(GarmeVan.Plugin.Tinkerforge.Plugin) })
            {
                var manifest = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins", plugin.Namespace.Split('.').Last(), "plugin.json")));
                var folder = Directory.CreateDirectory(Path.Combine(Directory.GetCurrentDirectory(), "Plugins", (string)manifest["Type"])).FullName;
                manifest["AssemblyPath"] = plugin.Assembly.Location;
                File.WriteAllText(Path.Combine(folder, "plugin.json"), manifest.ToString());
            }
        }

        public readonly ModulesHost Host = new ModulesHost();
        public readonly IDevices Devices;
        public readonly IPlugins Plugins;

        public PluginHost()
        {
            Host.Container.RegisterInstance<GarmeVan.Modules.Contracts.MessageHubs.IMessageHubs>(new GarmeVan.Modules.MessageHubs.MessageHubs(null));
            Devices = Host.Module<IDevices, GarmeVan.Modules.Devices.Devices>();
            Plugins = Host.Module<IPlugins, GarmeVan.Modules.Plugins.Plugins>();
        }

        public T Load<T>(string name, string type, object configuration) where T : IPlugin
            => (T)Plugins.LoadPlugin(new PluginConfig { Name = name, Type = type, Configuration = JObject.FromObject(configuration) });

        public T Register<T>(string name, string type, object config) where T : IDevice
            => (T)Devices.RegisterDevice(new DeviceRegistrationData
            {
                Name = name, Type = type, StartMode = GarmeVan.Modules.Contracts.Devices.DeviceStartMode.AutomaticAndFailOnError, Config = JObject.FromObject(config)
            });

        public void Dispose()
        {
            ((IDisposable)Devices).Dispose();
            ((IDisposable)Plugins).Dispose();
            Host.Dispose();
        }
    }

    public class TeltemexTests
    {
        private static TeltemexPlugin Load(PluginHost host, byte comPort)
            => host.Load<TeltemexPlugin>("bus" + comPort, "Teltemex", new { ComPort = comPort, CommandTimeoutMs = 500, CommandDelayMs = 5, AllowValueMapping = true });

        internal static T Wait<T>(Action<Action<T>> subscribe)
        {
            var done = new ManualResetEventSlim();
            var value = default(T);
            subscribe(v => { value = v; done.Set(); });
            Assert.True(done.Wait(5000), "no event");
            return value;
        }

        // The plug-in opens its configured port and registers and starts the device found at each address.
        [Fact]
        public void OpensBusAndDetectsDevices()
        {
            using (new Bus(51, new Module(1, "XDWI01"), new Module(2, "XY200")))
            using (var host = new PluginHost())
            {
                var plugin = Load(host, 51);
                Assert.Equal("COM51", plugin.TeltemexSerialPort.PortName);
                var found = plugin.AutoDetectDevicesAsync(1, 32, true).Result;
                Assert.Equal(new[] { "Teltemex.COM51@1", "Teltemex.COM51@2" }, found.Select(d => d.Name));
                Assert.Equal(new[] { "Teltemex.XDotI", "Teltemex.XEye200" }, found.Select(d => d.Type));
                Assert.Equal(2, plugin.AllDevices.Length);
                Assert.Equal("XDWI01", ((XDotI)found[0]).ProductCode);
                Assert.Throws<InvalidOperationException>(() => Load(host, 59)); // no port COM59
            }
        }

        // A device registered without address takes the address that holds its type.
        [Fact]
        public void DeviceWithoutAddressFindsItsType()
        {
            using (new Bus(52, new Module(1, "XY200"), new Module(2, "XDWI07", "SN42")))
            using (var host = new PluginHost())
            {
                Load(host, 52);
                var button = host.Register<XDotI>("button", "Teltemex.XDotI", new { PluginName = "bus52" });
                Assert.Equal(2, button.Address);
                Assert.Equal("SN42", button.SerialNumber);
            }
        }

        // An input line becomes the state event and sensor data; settings and LED commands are written as lines.
        [Fact]
        public void XDotIReportsInputAndDrivesLed()
        {
            using (var bus = new Bus(53, new Module(1, "XDWI01")))
            using (var host = new PluginHost())
            {
                Load(host, 53);
                var button = host.Register<XDotI>("button", "Teltemex.XDotI", new { Address = 1, StatusLedBehaviour = 2 });
                Assert.NotNull(bus.WaitForLine(l => l == "X001S[1:2]"));
                byte state = 0;
                button.InputDeviceStateChanged += s => state = s;
                Assert.True(Wait<XDotISensorData>(set => { button.DataGenerated += (_, d) => set(d); bus.Send("X001A[1]"); }).IsHigh);
                Assert.Equal(1, state);
                button.ControlButtonLed(3, 0.5f, 1f, 0.2f);
                Assert.NotNull(bus.WaitForLine(l => l == "X001B[3509920]"));
                button.SetOutputDeviceState(1);
                Assert.NotNull(bus.WaitForLine(l => l == "X001A[1:1]"));
            }
        }
    

        // Configured settings are sent at start; pick-up lines become the pick-up events and data.
        [Fact]
        public void XDotXReportsPickups()
        {
            using (var bus = new Bus(54, new Module(1, "XDWX01")))
            using (var host = new PluginHost())
            {
                Load(host, 54);
                var dot = host.Register<XDotX>("dot", "Teltemex.XDotX", new { Address = 1, LedBrightness = 5 });
                Assert.NotNull(bus.WaitForLine(l => l == "X001S[2:5]"));
                var pickedUp = false;
                dot.PickupNoAlarm += () => pickedUp = true;
                var data = Wait<XDotXSensorData>(set => { dot.DataGenerated += (_, d) => set(d); bus.Send("X001A[3]"); });
                Assert.True(pickedUp && data.IsPickup && !data.IsAlarm);
            }
        }

        // Zone, range and raw-data lines of the presence sensor are parsed into their events.
        [Fact]
        public void XEye200ParsesPresenceLines()
        {
            using (var bus = new Bus(55, new Module(1, "XY200")))
            using (var host = new PluginHost())
            {
                Load(host, 55);
                var eye = host.Register<XEye200>("eye", "Teltemex.XEye200", new { Address = 1 });
                Assert.Equal(5, Wait<byte>(set => { eye.PersonInZoneDetected += z => set(z); bus.Send("X001B[Dz=05]"); }));
                var raw = Wait<XEye200RawSensorData>(set => { eye.RawSensorData += r => set(r); bus.Send("X001B[Dr=1230450678]"); });
                Assert.Equal(new[] { 123, 45, 67, 8 }, new[] { raw.Centimeter, raw.NoiseLevel, raw.SignalLevel, raw.ErrorStatus }.Select(Convert.ToInt32));
            }
        }

        // The zone sensor's 0 means nobody is in a zone; any other value is the zone a person is in.
        [Fact]
        public void XEye100ReportsNobodyOnZeroAndTheZoneOtherwise()
        {
            using (var bus = new Bus(61, new Module(1, "XY100")))
            using (var host = new PluginHost())
            {
                Load(host, 61);
                var eye = host.Register<XEye100>("eye", "Teltemex.XEye100", new { Address = 1 });
                Assert.Equal(1, Wait<byte>(set => { eye.PersonInZoneDetected += z => set(z); bus.Send("X001A[1]"); }));
                Assert.True(Wait<bool>(set => { eye.NoPersonInZone += () => set(true); bus.Send("X001A[0]"); }));
            }
        }

        // The two-line pick-up event (tag line, then state line) gives the tag.
        [Fact]
        public void XRangeReportsPickedUpTag()
        {
            using (var bus = new Bus(56, new Module(1, "XRDR1")))
            using (var host = new PluginHost())
            {
                Load(host, 56);
                var range = host.Register<XRange>("range", "Teltemex.XRange", new { Address = 1 });
                byte tag = 0;
                range.PickUp += t => tag = t;
                var data = Wait<XRangeSensorData>(set => { range.DataGenerated += (_, d) => set(d); bus.Send("XR[PU005]"); bus.Send("X001A[1]"); });
                Assert.True(data.IsPickup);
                Assert.Equal(5, data.Tag);
                Assert.Equal(5, tag);
            }
        }

        // An RFID request returns the tag's value; an ERROR reply becomes InvalidOperationException.
        [Fact]
        public void XRange2RequestsTagData()
        {
            var reader = new Module(1, "XRDR2");
            reader.Replies["UID?"] = "TD=UID:04A1B2C3";
            reader.Replies["TNR?"] = "ERROR=NOTAG";
            using (new Bus(57, reader))
            using (var host = new PluginHost())
            {
                Load(host, 57);
                var range = host.Register<XRange2>("rfid", "Teltemex.XRange2", new { Address = 1 });
                Assert.Equal("04A1B2C3", range.RequestUid());
                Assert.Equal("NOTAG", Assert.Throws<InvalidOperationException>(() => range.RequestTagNumber()).Message);
            }
        }

        // A UID request for a tag number reports the reader's ERROR reply as the other requests do.
        [Fact]
        public void XRange2ReportsAnErrorToAUidRequestByTagNumber()
        {
            var reader = new Module(1, "XRDR2");
            reader.Replies["UID?#7"] = "ERROR=NOTAG";
            using (new Bus(62, reader))
            using (var host = new PluginHost())
            {
                Load(host, 62);
                var range = host.Register<XRange2>("rfid", "Teltemex.XRange2", new { Address = 1 });
                Assert.Equal("NOTAG", Assert.Throws<InvalidOperationException>(() => range.RequestUid(7)).Message);
            }
        }

        // The touch line's bit field gives the pressed buttons.
        [Fact]
        public void XTouchReportsButtons()
        {
            using (var bus = new Bus(58, new Module(1, "XT100")))
            using (var host = new PluginHost())
            {
                Load(host, 58);
                var touch = host.Register<XTouch>("touch", "Teltemex.XTouch", new { Address = 1 });
                var states = Wait<XTouchSensorData>(set => { touch.ButtonStatesChanged += b => set(b); bus.Send("X001A[5]"); });
                Assert.Equal(new[] { false, true, false, false }, new[] { states.Button0Pressed, states.Button1Pressed, states.Button2Pressed, states.Button3Pressed });
            }
        }

        // A colour goes out as colour number and RGB in hex; a ramp maps its intensity onto 0..99. (Colour strings
        // in the configuration need 047 HslColor, whose patterns are hidden strings: not reached here.)
        [Fact]
        public void XWaveSendsColorsAndRamps()
        {
            using (var bus = new Bus(60, new Module(1, "XWL501")))
            using (var host = new PluginHost())
            {
                Load(host, 60);
                var wave = host.Register<XWave>("wave", "Teltemex.XWave", new { Address = 1 });
                wave.SetColor(1, 255, 128, 0);
                Assert.NotNull(bus.WaitForLine(l => l == "X001B[11FF8000]"));
                wave.Ramp(1f, 1, 20);
                Assert.NotNull(bus.WaitForLine(l => l == "X001B[299120]"));
            }
        }
    }
}
