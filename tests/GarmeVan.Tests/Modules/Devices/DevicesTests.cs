using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using DryIoc;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.Devices;
using GarmeVan.Modules.Devices;
using JsonRPC;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GarmeVan.Tests.Modules.Devices
{
    // 006 devices: the registry and a serial-port sensor on a pseudo-terminal linked as COMn in the working
    // directory; the test host preloads the modem-control shim (see GarmeVan.Tests.csproj).
    public class DevicesTests
    {
        internal sealed class TestLogger : LoggerBase, GarmeVan.Modules.Contracts.Logger.ILogger
        {
            public TestLogger() : base("tests") { }
            public override void WriteLog(LogEntry logEntry) { }
            public LogLevel MinLogLevel { get; set; }
            public bool CacheLogMessages { get; set; }
            public LogEntry[] CachedLogEntries => new LogEntry[0];
            public void DeleteArchivedFilesOlderThan(int days) { }
        }

        // A serial line: the device end of a pseudo-terminal, reachable as "COMn".
        private sealed class SerialLine : IDisposable
        {
            [DllImport("libc")] private static extern int posix_openpt(int flags);
            [DllImport("libc")] private static extern int grantpt(int fd);
            [DllImport("libc")] private static extern int unlockpt(int fd);
            [DllImport("libc")] private static extern int ptsname_r(int fd, StringBuilder buf, IntPtr len);
            [DllImport("libc")] private static extern int symlink(string target, string link);
            [DllImport("libc")] private static extern int close(int fd);
            [DllImport("libc")] private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

            private readonly int master = posix_openpt(2 | 0x100);
            private readonly string link;

            public SerialLine(byte comPort)
            {
                grantpt(master);
                unlockpt(master);
                var name = new StringBuilder(128);
                ptsname_r(master, name, (IntPtr)name.Capacity);
                link = Path.Combine(Environment.CurrentDirectory, "COM" + comPort);
                File.Delete(link);
                symlink(name.ToString(), link);
            }

            public void Send(string text) => write(master, Encoding.ASCII.GetBytes(text), (IntPtr)text.Length);

            public string Receive()
            {
                var buffer = new byte[256];
                return Encoding.ASCII.GetString(buffer, 0, (int)read(master, buffer, (IntPtr)buffer.Length));
            }

            public void Dispose()
            {
                File.Delete(link);
                close(master);
            }
        }

        internal static GarmeVan.Modules.Devices.Devices CreateRegistry(MessageHandler handler)
        {
            var container = new Container();
            var logger = new TestLogger();
            container.RegisterInstance<GarmeVan.Modules.Contracts.Logger.ILogger>(logger);
            container.RegisterInstance<GarmeVan.Modules.Contracts.MessageHubs.IMessageHubs>(new GarmeVan.Modules.MessageHubs.MessageHubs(null));
            return new GarmeVan.Modules.Devices.Devices(handler, logger, container);
        }

        private static DeviceRegistrationData SerialPortData(string name, DeviceStartMode startMode) => new DeviceRegistrationData
        {
            Name = name, Type = "SerialPort", StartMode = startMode, Config = JObject.Parse("{ComPort: 41, ManualRead: true}")
        };

        // {Name, Type, Config, StartMode} -> device made with its config, published under its RPC name; Manual stays stopped.
        [Fact]
        public void RegistersAndPublishesDevice()
        {
            var handler = new MessageHandler();
            using (var devices = CreateRegistry(handler))
            {
                Assert.Contains("SerialPort", devices.DeviceTypes);
                var device = (GarmeVan.Modules.Devices.SerialPort)devices.RegisterDevice(SerialPortData("scale", DeviceStartMode.Manual));
                Assert.Equal((byte?)41, device.DeviceConfig.ComPort);
                Assert.Equal(DeviceState.Stopped, device.State);
                Assert.Same(device, devices.FindByName("scale"));
                Assert.Same(device, handler.FindRegisteredInstance(global::JsonRPC.Reflection.RPCTypeInfoDatabase.Get(device.GetType()).GetInstanceId(device)));

                Assert.Throws<InvalidOperationException>(() => devices.RegisterDevice(SerialPortData("scale", DeviceStartMode.Manual)));
                Assert.Same(device, devices.RegisterDevice(SerialPortData("scale", DeviceStartMode.Manual), false));
                Assert.Throws<InvalidOperationException>(() => devices.RegisterDevice(new DeviceRegistrationData { Name = "x", Type = "NoSuchDevice" }));
            }
        }

        // started on the port, a CR LF line from the device is read without its line end; written lines end in CR LF.
        [Fact]
        public void SerialPortReadsAndWritesLines()
        {
            using (var line = new SerialLine(41))
            using (var devices = CreateRegistry(new MessageHandler()))
            {
                var device = (GarmeVan.Modules.Devices.SerialPort)devices.RegisterDevice(SerialPortData("scale", DeviceStartMode.AutomaticAndFailOnError));
                Assert.Equal(DeviceState.Started, device.State);
                Assert.True(device.Ready().IsCompleted);
                Assert.Equal(41, device.Port);

                device.ReadTimeout = 3000;
                line.Send("12.5 kg\r\n");
                Assert.Equal("12.5 kg", device.ReadLine());
                device.WriteLine("TARE");
                Assert.Equal("TARE\r\n", line.Receive());

                device.Stop().Wait();
                Assert.Equal(DeviceState.Stopped, device.State);
            }
        }
    
        // a remote device starts when the remote side reports it started; its events become sensor data.
        [Fact]
        public void RemoteDeviceStartsWhenReported()
        {
            using (var devices = CreateRegistry(new MessageHandler()))
            {
                var gecco = (Gecco)devices.RegisterDevice(new DeviceRegistrationData { Name = "gestures", Type = "Gecco", StartMode = DeviceStartMode.AutomaticAndIgnoreErrors });
                Assert.Equal(DeviceState.Starting, gecco.State);
                gecco.ReportDeviceStarted();
                Assert.True(gecco.Ready().Wait(3000));
                gecco.ReportEventFired("swipe", JToken.FromObject(new { direction = "left" }));
                Assert.Equal("swipe", gecco.LastData.EventName);
                Assert.Equal("left", (string)gecco.LastData.Payload["direction"]);
                gecco.ReportDeviceStopped();
            }
        }

        // a remote device whose remote side reported an error starts again once the remote side reports it started.
        [Fact]
        public void RemoteDeviceStartsAgainAfterReportedError()
        {
            using (var devices = CreateRegistry(new MessageHandler()))
            {
                var site = (IsolatedWebSite)devices.RegisterDevice(new DeviceRegistrationData { Name = "site", Type = "IsolatedWebSite", StartMode = DeviceStartMode.AutomaticAndIgnoreErrors });
                try
                {
                    site.ReportDeviceError("page not loaded");
                    Assert.True(SpinWait.SpinUntil(() => site.State == DeviceState.Error, 3000));

                    var start = site.Start();
                    site.ReportDeviceStarted();
                    Assert.True(start.Wait(3000));
                    Assert.Equal(DeviceState.Started, site.State);
                }
                finally
                {
                    site.ReportDeviceStopped();
                }
            }
        }

        // a card put into the (stand-in WinRT) reader and taken out is reported as added, then removed.
        [Fact]
        public void SmartCardReaderReportsCards()
        {
            var reader = new global::Windows.Devices.SmartCards.SmartCardReader("reader0", "Stand-in reader");
            global::Windows.Devices.SmartCards.SmartCardReader.StandInReaders.Add(reader);
            try
            {
                using (var devices = CreateRegistry(new MessageHandler()))
                {
                    var sensor = (GarmeVan.Modules.Devices.SmartCardReader)devices.RegisterDevice(new DeviceRegistrationData { Name = "cards", Type = "SmartCardReader", StartMode = DeviceStartMode.AutomaticAndFailOnError });
                    var card = reader.InsertCard();
                    Assert.True(sensor.LastData.IsCardAdded);
                    Assert.True(sensor.LastData.SmartCard.IsValid);
                    Assert.Equal("Stand-in reader", sensor.LastData.SmartCard.Name);
                    reader.RemoveCard(card);
                    Assert.True(sensor.LastData.IsCardRemoved);
                }
            }
            finally
            {
                global::Windows.Devices.SmartCards.SmartCardReader.StandInReaders.Remove(reader);
            }
        }
    
        [DllImport("TF2KAPI.dll")]
        private static extern void StandInSetRange(short inRange, short currRange);

        // the Larco mat reports pressed while the (stand-in) TF2000 sensor sees an object in range, then released.
        [Fact]
        public void LarcoMatReportsPressure()
        {
            using (var devices = CreateRegistry(new MessageHandler()))
            {
                StandInSetRange(0, 0);
                var mat = (LarcoMat)devices.RegisterDevice(new DeviceRegistrationData
                {
                    Name = "mat", Type = "LarcoMat", StartMode = DeviceStartMode.AutomaticAndFailOnError, Config = JObject.Parse("{CheckDelayInMilliseconds: 20}")
                });
                Thread.Sleep(300); // the monitor takes its first reading
                StandInSetRange(1, 30);
                Assert.True(SpinWait.SpinUntil(() => mat.LastData?.IsPressed == true, 3000));
                StandInSetRange(0, 0);
                Assert.True(SpinWait.SpinUntil(() => mat.LastData?.IsPressed == false, 3000));
            }
        }
    }
}
