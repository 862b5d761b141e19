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

        public readonly Part2Host Host = new Part2Host();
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

        private static T Wait<T>(Action<Action<T>> subscribe)
        {
            var done = new ManualResetEventSlim();
            var value = default(T);
            subscribe(v => { value = v; done.Set(); });
            Assert.True(done.Wait(5000), "no event");
            return value;
        }

        // 010-J1, J2: the plug-in opens its configured port and registers and starts the device found at each address.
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

        // 010-J3: a device registered without address takes the address that holds its type.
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

        // 010-J4: an input line becomes the state event and sensor data; settings and LED commands are written as lines.
        [Fact]
        public void XDotIReportsInputAndDrivesLed()
        {
            using (var bus = new Bus(53, new Module(1, "XDWI01")))
            using (var host = new PluginHost())
            {
                Load(host, 53);
                var button = host.Register<XDotI>("button", "Teltemex.XDotI", new { Address = 1, StatusLedBehaviour = 2 });
                Assert.NotNull(bus.WaitForLine(l => l == "X001S[1:2]"));
                Assert.Equal(1, Wait<byte>(set => { button.InputDeviceStateChanged += s => set(s); bus.Send("X001A[1]"); }));
                Assert.True(button.LastData.IsHigh);
                button.ControlButtonLed(3, 0.5f, 1f, 0.2f);
                Assert.NotNull(bus.WaitForLine(l => l == "X001B[3509920]"));
                button.SetOutputDeviceState(1);
                Assert.NotNull(bus.WaitForLine(l => l == "X001A[1:1]"));
            }
        }
    }
}
