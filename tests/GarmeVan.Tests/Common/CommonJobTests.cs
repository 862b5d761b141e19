using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using GarmeVan.Common;
using GarmeVan.Common.Colors;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using GarmeVan.Common.KeyboardDriver;
using GarmeVan.Common.MiniDump;
using GarmeVan.Common.Processes;
using GarmeVan.Common.RawInput;
using GarmeVan.Common.Security;
using GarmeVan.Common.Module;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Common.Registry;
using GarmeVan.Common.User;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Xunit;
using StringTable = GarmeVan.Common.StringTable.StringTable;

namespace GarmeVan.Tests.Common
{
    /// <summary>Collects what reaches a logger, as the processes' loggers derive from LoggerBase.</summary>
    public sealed class ListLogger : GarmeVan.Common.LoggerBase
    {
        public readonly BlockingCollection<LogEntry> Entries = new BlockingCollection<LogEntry>();
        public override void WriteLog(LogEntry logEntry) => Entries.Add(logEntry);
    }

    /// <summary>The raw-input host's side as 025 serves it: Fire… raises the event its subscribers receive.</summary>
    public sealed class RawInputHost : IRemoteRawInputHandler
    {
        public event RawInputMouseDataReceivedEventHandler MouseDataReceived;
        public event RawInputKeyboardDataReceivedEventHandler KeyboardDataReceived;
        public void FireMouseDataReceived(InputMouseData mouseData) => MouseDataReceived?.Invoke(mouseData);
        public void FireKeyboardDataReceived(InputKeyboardData keyboardData) => KeyboardDataReceived?.Invoke(keyboardData);
    }

    public class CommonJobTests
    {
        [Fact] // The service's IFileSystem contract over a named pipe; LogRPCSystem logs the connect
        public void FileSystemContractServedOverNamedPipe()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            var root = Path.Combine(Path.GetTempPath(), name);
            var logger = new ListLogger();
            using (var server = NetPipeServer.MessageServer(name))
            {
                server.Handler.RegisterInstance(new FileSystem(server.Handler));
                logger.LogRPCSystem(server, RPCLogFlags.ConnectionState);
                server.Start();
                using (var client = NetPipeClient.MessageClient(name, "tests"))
                {
                    Assert.True(client.Start(5000, true));
                    var fs = client.GetProxy<IFileSystem>();

                    fs.CreateDirectoryAsync(Path.Combine(root, "a", "sub")).Wait(5000);
                    fs.WriteAllTextAsync(Path.Combine(root, "a", "one.txt"), "kiosk").Wait(5000);
                    fs.WriteAsync(Path.Combine(root, "a", "sub", "two.txt"), new byte[] { 1, 2, 3 }).Wait(5000);

                    var progress = new BlockingCollection<int[]>();
                    var handler = fs.CreateProgressHandler();
                    handler.ProgressChanged += (current, total, info) => progress.Add(new[] { current, total });
                    Assert.True(fs.CopyAsync(Path.Combine(root, "a"), Path.Combine(root, "b"), handler).Wait(5000));
                    WaitUntil(() => progress.Any(p => p[0] == 2 && p[1] == 2));

                    Assert.Equal("kiosk", fs.ReadAllTextAsync(Path.Combine(root, "b", "one.txt")).Result);
                    Assert.Equal(new byte[] { 2, 3 }, fs.ReadAsync(Path.Combine(root, "b", "sub", "two.txt"), 1, 2).Result);
                    var found = fs.EnumerateAsync(root, "*.txt", true).Result;
                    Assert.Equal(4, found.Count(f => f.IsFile));
                    Assert.True(fs.IsDirectory(Path.Combine(root, "b", "sub")));

                    fs.DeleteAsync(root, true).Wait(5000);
                    Assert.False(fs.Exists(root));
                }
            }
            Assert.Contains(logger.Entries.ToArray(), e => e.Text.EndsWith(" connected.") && e.Facility == LogFacilities.Rpc);
        }

        [Fact] // A copy the client cancelled through its progress handler stops before copying
        public void FileSystemCopyStopsWhenCancelled()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            var root = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(Path.Combine(root, "a"));
            File.WriteAllText(Path.Combine(root, "a", "one.txt"), "kiosk");
            try
            {
                using (var server = NetPipeServer.MessageServer(name))
                {
                    server.Handler.RegisterInstance(new FileSystem(server.Handler));
                    server.Start();
                    using (var client = NetPipeClient.MessageClient(name, "tests"))
                    {
                        Assert.True(client.Start(5000, true));
                        var fs = client.GetProxy<IFileSystem>();
                        var handler = fs.CreateProgressHandler();
                        handler.Cancel();
                        Assert.True(handler.MustCancel);
                        Assert.ThrowsAny<Exception>(() => fs.CopyAsync(Path.Combine(root, "a"), Path.Combine(root, "b"), handler).Wait(5000));
                        Assert.False(File.Exists(Path.Combine(root, "b", "one.txt")));
                    }
                }
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        private static void WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact] // Registry key object on Mono's registry
        public void RegistryKeyCreatesReadsAndDeletes()
        {
            var key = new GarmeVanRegistryKey("HKCU").CreateSubKey(@"Software\GarmeVan.Tests\" + Guid.NewGuid().ToString("N"));
            var child = key.CreateSubKey("child");
            Assert.True(key.Exists);
            Assert.StartsWith(@"HKCU\Software\GarmeVan.Tests\", key.Path);

            child.SetIntValue("count", 7);
            child.SetStringValue("name", "kiosk");
            child.SetBoolValue("flag", true);
            Assert.Equal(7, child.GetIntValue("count", 0));
            Assert.Equal("kiosk", child.GetStringValue("name", null));
            Assert.True(child.GetBoolValue("flag", false));
            Assert.Equal(42L, child.GetLongValue("missing", 42));
            Assert.Equal(new[] { "child" }, key.GetSubKeyNames());
            Assert.Null(key.GetSubKey("nothing"));

            key.Delete();
            Assert.False(key.Exists);
            Assert.False(child.Exists);
        }

        [Fact] // A key not yet created lists no values; a hive key has no parent
        public void RegistryKeyNotYetCreatedListsNoValues()
        {
            var missing = new GarmeVanRegistryKey(@"HKCU\Software\GarmeVan.Tests\" + Guid.NewGuid().ToString("N"));
            Assert.Empty(missing.GetValueNames());
            Assert.Null(new GarmeVanRegistryKey("HKCU").GetParent());
        }

        [Fact] // The autologon password is encrypted at rest and read back
        public void StartupSettingsEncryptAutologonPassword()
        {
            var settings = new StartupSettings
            {
                AutoLogon = true,
                AutoLogonCredentials = new UserCredentials("kiosk", "secret"),
                EmergencyKeyCombos = new[] { new KeyCombo { Keys = new[] { ScanCode.Control, ScanCode.Alt, ScanCode.Delete, ScanCode.None } } }
            };

            var json = settings.ToJson(true).ToString();
            Assert.DoesNotContain("secret", json);

            var read = StartupSettings.FromJson(json, true, null);
            Assert.Equal("secret", read.AutoLogonCredentials.Password);
            Assert.True(read.AutoLogon);
            Assert.True(read.EmergencyKeyCombos[0].Equals(settings.EmergencyKeyCombos[0]));
            Assert.Equal("secret", StartupSettings.FromJson(settings.ToJson(false), false, null).AutoLogonCredentials.Password);
        }

        [Fact] // A string missing in the current locale comes from the default locale and is reported
        public void StringTableFallsBackToDefaultLocale()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file,
                "<StringTable DefaultLocale=\"en\">" +
                "<Locale Name=\"en\"><String Id=\"hello\">Hello</String><String Id=\"bye\">Bye</String></Locale>" +
                "<Locale Name=\"de\"><String Id=\"hello\">Hallo</String></Locale>" +
                "</StringTable>");
            var table = new StringTable(file) { CurrentLocale = "de" };
            File.Delete(file);
            var reported = new List<string>();
            table.DefaultLocaleUsedForString += (id, locale) => reported.Add(id + "@" + locale);

            Assert.Equal("Hallo", table.GetString("hello"));
            Assert.Equal("Bye", table.GetString("bye"));
            Assert.Equal(new[] { "bye@en" }, reported);
            Assert.False(table.TryGetString("nothing", out _));
            Assert.Empty(table.UnusedStringIds);
        }

        [Fact] // Wildcard search and the debouncer's single call after quiet time
        public void TextScannerAndDebouncer()
        {
            Assert.True(new TextScanner("kio*mode").IsMatch("Kiosk Mode"));
            Assert.False(new TextScanner("kio*mode", true).IsMatch("Kiosk Mode"));

            var calls = 0;
            using (var debouncer = new Debouncer(() => Interlocked.Increment(ref calls), TimeSpan.FromMilliseconds(100)))
            {
                for (var i = 0; i < 5; i++)
                    debouncer.Invoke();
                Thread.Sleep(500);
            }
            Assert.Equal(1, calls);
        }

        [Fact] // The last term after a wildcard matches at the end of the text, also where it occurs before
        public void TextScannerMatchesTheLastTermAtTheEnd()
        {
            Assert.True(new TextScanner("*.de").IsMatch("www.de-shop.de"));
            Assert.False(new TextScanner("*.de").IsMatch("www.de-shop.com"));
        }

        [Fact] // Programs are compared by path; one the runtime made from content has no Guid
        public void SecurityChangesCompareProgramsByPath()
        {
            var before = new SystemSecuritySettings { Type = SystemSecuritySettingsType.Default };
            before.Programs.Add(new ExecutableAccess { Path = @"C:\kiosk\tool.exe", Guid = "a", Denied = true });
            var after = new SystemSecuritySettings { Type = SystemSecuritySettingsType.Default };
            after.Programs.Add(new ExecutableAccess { IsGenerated = true, Path = @"C:\Kiosk\Tool.exe", Denied = true });
            after.Programs.Add(new ExecutableAccess { IsGenerated = true, Path = @"C:\kiosk\other.exe", Denied = true });

            var changes = new SystemSecurityChanges(before, after);

            Assert.Equal(@"C:\kiosk\other.exe", Assert.Single(changes.AddedPrograms).Path);
            Assert.Empty(changes.RemovedPrograms);
        }

        [Fact] // 047: the no-reentrant timer fires again after a handler threw once
        public void NoReentrantTimerFiresAgainAfterAHandlerThrew()
        {
            var calls = 0;
            using (var timer = new NoReentrantTimer(TimeSpan.FromMilliseconds(50)))
            {
                timer.Elapsed += (sender, args) =>
                {
                    if (Interlocked.Increment(ref calls) == 1)
                        throw new InvalidOperationException("once");
                };
                timer.Start();
                WaitUntil(() => calls >= 2);
            }
        }

        [Fact] // Exit watch on a started process, once; a cancelled wait ends without the process
        public void ProcessExitIsWatchedOnceAndWaitCanBeCancelled()
        {
            using (var sleeper = System.Diagnostics.Process.Start("sleep", "5"))
            using (var cancel = new CancellationTokenSource())
            {
                var waiting = sleeper.WaitForExitAsync(cancel.Token);
                cancel.Cancel();
                Assert.Throws<AggregateException>(() => waiting.Wait(5000));
                sleeper.Kill();
            }

            var exits = 0;
            using (var quick = System.Diagnostics.Process.Start("sleep", "0.2"))
            {
                quick.RegisterOnExited(() => Interlocked.Increment(ref exits));
                Assert.True(quick.WaitForExitAsync().Wait(5000));
                WaitUntil(() => exits == 1);
                Thread.Sleep(200);
                Assert.Equal(1, exits);
            }
        }

        [Fact] // Device ids from VID/PID text, colours between HSL and RGB
        public void DeviceIdAndColourConversions()
        {
            Assert.Equal(0x046DC31Cu, DeviceHelper.GenerateDeviceId(new KeyboardDeviceIdentificator("keyboard", "0x046D", "0xC31C")));

            var red = ((HslColor)System.Drawing.Color.FromArgb(255, 0, 0)).ToRGB();
            Assert.Equal(new byte[] { 255, 0, 0, 255 }, new[] { red.Red, red.Green, red.Blue, red.Alpha });
            System.Drawing.Color back = new HslColor(120f, 1f, 0.25f);
            Assert.Equal(System.Drawing.Color.FromArgb(0, 128, 0).ToArgb(), back.ToArgb());
        }

        [Fact] // The shipped config/nlog.config takes what a program logs into its file under the logging root
        public void NLogConfigurationWritesProgramLogFile()
        {
            GarmeVan.Common.NLogConfiguration.Initialize();
            var text = "NLog " + Guid.NewGuid();
            NLog.LogManager.GetLogger("tests").Info(text);
            NLog.LogManager.Flush();

            var target = NLog.LogManager.Configuration.AllTargets.OfType<NLog.Targets.FileTarget>().Single();
            var file = target.FileName.Render(NLog.LogEventInfo.CreateNullEvent());
            Assert.StartsWith(NLog.GlobalDiagnosticsContext.Get(GarmeVan.Common.NLogConfiguration.ROOT_LOG_DIRECTORY_PATH_PROPERTY), file);
            Assert.Contains(text, File.ReadAllText(file));
        }

        [Fact] // RawInputHandler hands its subscribers the keyboard data the remote raw-input host raises
        public void RawInputHandlerForwardsRemoteKeyboardData()
        {
            var name = "GarmeVan.Tests." + Guid.NewGuid().ToString("N");
            using (var server = NetPipeServer.MessageServer(name))
            {
                server.Handler.RegisterInstance(new RawInputHost());
                server.Start();
                using (var client = NetPipeClient.MessageClient(name, "tests"))
                {
                    Assert.True(client.Start(5000, true));
                    var remote = client.GetProxy<IRemoteRawInputHandler>();
                    RawInputHandler.Instance.GetRemoteRawInputHandler = () => remote;
                    var received = new BlockingCollection<InputKeyboardData>();
                    RawInputKeyboardDataReceivedEventHandler handler = received.Add;
                    try
                    {
                        RawInputHandler.Instance.KeyboardDataReceived += handler;
                        remote.FireKeyboardDataReceived(new InputKeyboardData { ScanCode = 0x36, VirtualKey = (int)VirtualKey.Shift });
                        Assert.True(received.TryTake(out var data, 5000));
                        Assert.Equal(VirtualKey.RightShift, data.AdjustedVirtualKey);
                    }
                    finally
                    {
                        RawInputHandler.Instance.KeyboardDataReceived -= handler;
                        RawInputHandler.Instance.GetRemoteRawInputHandler = null;
                    }
                }
            }
        }

        [Fact] // The driver's emergency combos are stored under HKLM (the IOCTL is skipped without the driver)
        public void KeyboardDriverStoresTwoEmergencyCombos()
        {
            var driver = new KeyboardDriverForAdminAccess();
            var before = driver.EmergencyKeyCombos;
            try
            {
                driver.EmergencyKeyCombos = new[]
                {
                    new KeyCombo { Keys = new[] { ScanCode.Control, ScanCode.Alt, ScanCode.Delete, ScanCode.None } },
                    new KeyCombo { Keys = new[] { ScanCode.LeftShift, ScanCode.F12, ScanCode.None, ScanCode.None } }
                };
                var read = driver.EmergencyKeyCombos;
                Assert.Equal("Control+Alt+Delete", read[0].ToString());
                Assert.Equal("LeftShift+F12", read[1].ToString());
                Assert.Throws<ArgumentOutOfRangeException>(() => driver.EmergencyKeyCombos = new[] { new KeyCombo() });
            }
            finally
            {
                driver.EmergencyKeyCombos = before;
            }
        }

        [Fact] // A %{sf:…} macro in a security setting's path is replaced by the registry value it names
        public void MacroResolverExpandsRegistryMacro()
        {
            var key = @"HKEY_CURRENT_USER\Software\GarmeVan.Tests\" + Guid.NewGuid().ToString("N");
            Microsoft.Win32.Registry.SetValue(key, "Folder", "kiosk");
            try
            {
                Assert.Equal(@"C:\kiosk\app.exe", MacroResolver.Expand(@"C:\%{sf:" + key + @"\Folder}\app.exe", null));
                Assert.Throws<ArgumentException>(() => MacroResolver.Expand("%{xx:Folder}", null));
            }
            finally
            {
                Microsoft.Win32.Registry.CurrentUser.DeleteSubKeyTree(key.Substring(@"HKEY_CURRENT_USER\".Length));
            }
        }

        [Fact] // The service writes exception dumps only into the logging folder, under a plain file name
        public void MiniDumpRefusesPathsOutsideTheLoggingFolder()
        {
            var logging = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "Logging");
            Assert.Throws<ArgumentException>(() => MiniDumpHelper.MiniDumpException(Path.GetTempPath(), "a.dmp", 1, IntPtr.Zero, 1, IntPtr.Zero));
            Assert.Throws<ArgumentException>(() => MiniDumpHelper.MiniDumpException(logging + "-other", "a.dmp", 1, IntPtr.Zero, 1, IntPtr.Zero));
            Assert.Throws<ArgumentException>(() => MiniDumpHelper.MiniDumpException(logging, Path.Combine("..", "a.dmp"), 1, IntPtr.Zero, 1, IntPtr.Zero));
        }

        [Fact] // 047: an exception dump goes beside what the logging folder holds, instead of deleting it first (dbghelp is Windows: the write itself stops there)
        public void MiniDumpKeepsTheLoggingFolder()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GarmeVan", "Logging", "Tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "service.log"), "kiosk");
            try
            {
                Record.Exception(() => MiniDumpHelper.MiniDumpException(folder, "a.dmp", 1, IntPtr.Zero, (uint)System.Diagnostics.Process.GetCurrentProcess().Id, IntPtr.Zero));
                Assert.True(File.Exists(Path.Combine(folder, "service.log")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact] // 047: a remote path the server answers with 404 raises, as a missing local file does, instead of giving the error page as content
        public void VirtualFileSystemRaisesOnAnErrorStatus()
        {
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            var prefix = $"http://127.0.0.1:{((System.Net.IPEndPoint)port.LocalEndpoint).Port}/";
            port.Stop();
            using (var listener = new System.Net.HttpListener())
            {
                listener.Prefixes.Add(prefix);
                listener.Start();
                var served = System.Threading.Tasks.Task.Run(() =>
                {
                    var context = listener.GetContext();
                    context.Response.StatusCode = 404;
                    var body = System.Text.Encoding.UTF8.GetBytes("not found");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                });
                Assert.Throws<System.Net.Http.HttpRequestException>(() => VirtualFileSystem.GetContent(prefix + "settings.json"));
                Assert.True(served.Wait(5000));
            }
        }

        [Fact] // Runtime flags under HKCU\Software\GarmeVan
        public void RegistryAccessRunModeRoundTrips()
        {
            var before = RegistryAccess.RunMode;
            try
            {
                RegistryAccess.RunMode = GarmeVanRunMode.Maintenance;
                Assert.Equal(GarmeVanRunMode.Maintenance, RegistryAccess.RunMode);
            }
            finally
            {
                RegistryAccess.RunMode = before;
            }
        }
    }
}
