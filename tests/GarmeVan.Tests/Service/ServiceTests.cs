using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.FileSystem;
using Microsoft.Win32;
using Xunit;

namespace GarmeVan.Tests.Service
{
    [Collection("GarmeVan.Service pipe")]
    public class ServiceTests
    {
        [Fact] // machine shell replacement set and read back over the service pipe (registry)
        public void MachineShellReplacementRoundTripsOverPipe()
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon").Dispose();
            using (var service = new ServiceFixture())
            {
                var system = service.Proxy<IGarmeVanServiceSystem>();
                system.SetShellReplacementForMachine(ShellType.GarmeVanShell);
                Assert.Equal(ShellType.GarmeVanShell, system.GetShellReplacementForMachine());
                system.SetShellReplacementForMachine(ShellType.WindowsExplorerShell);
                Assert.Equal(ShellType.WindowsExplorerShell, system.GetShellReplacementForMachine());
            }
        }

        [Fact] // the privileged file system writes, lists and reads for a client
        public void FileSystemContractWritesAndReadsOverPipe()
        {
            var dir = Path.Combine(Path.GetTempPath(), "gv-fs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            using (var service = new ServiceFixture())
            {
                var fileSystem = service.Proxy<IFileSystem>();
                var file = Path.Combine(dir, "a.txt");
                fileSystem.WriteAllTextAsync(file, "kiosk").Wait(10000);
                Assert.Equal("kiosk", fileSystem.ReadAllTextAsync(file).Result);
                Assert.Contains(fileSystem.EnumerateAsync(dir).Result, e => e.Name == "a.txt" && e.IsFile);
            }
            Directory.Delete(dir, true);
        }

        [Fact] // removing the startup settings puts the standard shell back also when autologon is off
        public void RemovingStartupSettingsRevertsShellWithoutAutologon()
        {
            using (var winlogon = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon"))
                winlogon.SetValue("AutoAdminLogon", "0");
            using (var service = new ServiceFixture())
            {
                var system = service.Proxy<IGarmeVanServiceSystem>();
                system.SetShellReplacementForMachine(ShellType.GarmeVanShell);
                Assert.True(service.Proxy<IGarmeVanServiceStartup>().RemoveStartupSettingsAsync().Wait(10000));
                Assert.Equal(ShellType.WindowsExplorerShell, system.GetShellReplacementForMachine());
            }
        }

        [Fact] // a client's log entry reaches the service's log sink; the minimum level filters
        public void LogSinkTakesEntriesAndFiltersByLevel()
        {
            using (var service = new ServiceFixture())
            {
                var generated = new BlockingCollection<LogEntry>();
                service.Resolve<IGarmeVanServiceLogger>().LogGenerated += e => { if (e.Facility == "Tests") generated.Add(e); };
                var log = service.Proxy<IGarmeVanServiceLogger>();
                log.Log(LogLevel.Warning, "first", "Tests");
                Assert.True(generated.TryTake(out var entry, 10000));
                Assert.Equal("first", entry.Text);

                log.MinLogLevelForGarmeVanLog = LogLevel.Error;
                Assert.Equal(LogLevel.Error, log.MinLogLevelForGarmeVanLog);
                log.Log(LogLevel.Warning, "filtered", "Tests");
                log.Log(LogLevel.Error, "second", "Tests");
                Assert.True(generated.TryTake(out entry, 10000));
                Assert.Equal("second", entry.Text);
            }
        }

        [Fact] // a log entry is replicated to the local remote client at the port 029 writes (RemoteClientContactPort)
        public void LogEntryIsReplicatedToRemoteClientPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DRALEVIO\GarmeVan"))
                key.SetValue("RemoteClientContactPort", port);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            try
            {
                using (var service = new ServiceFixture())
                {
                    service.Proxy<IGarmeVanServiceLogger>().Log(LogLevel.Warning, "replicate-me", "Tests");
                    var deadline = DateTime.UtcNow.AddSeconds(20);
                    string body = "";
                    while (!body.Contains("replicate-me"))
                    {
                        var request = listener.GetContextAsync();
                        Assert.True(request.Wait(deadline - DateTime.UtcNow), "no request at the remote client port");
                        using (var reader = new StreamReader(request.Result.Request.InputStream))
                            body = reader.ReadToEnd();
                        request.Result.Response.Close();
                    }
                    listener.Stop(); // a later entry's request then fails at once instead of holding the service's disposal
                }
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact] // at service start a runtime that was seen and never exited cleanly is reported once as a crash
        public void RuntimeCrashIsReportedOnceAtServiceStart()
        {
            var lastSeen = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            RegistryAccess.RuntimeTimestamp = lastSeen.Ticks;
            RegistryAccess.HasExitedSuccessfully = false;
            using (var service = new ServiceFixture())
            {
                var entries = new BlockingCollection<LogEntry>();
                service.Resolve<IGarmeVanServiceLogger>().LogGenerated += e => { if (e.Type == LogType.RuntimeEvent) entries.Add(e); };
                var runtime = service.Resolve<IGarmeVanServiceRuntime>();
                Action onServiceStarting = () => runtime.GetType().GetMethod("OnServiceStarting").Invoke(runtime, null);
                onServiceStarting();
                Assert.True(entries.TryTake(out var entry, 5000));
                Assert.Equal(LogLevel.Error, entry.Level);
                Assert.StartsWith("Runtime has exited unexpectedly", entry.Text);
                Assert.Equal(lastSeen, entry.TimeUTC);
                Assert.True(RegistryAccess.HasExitedSuccessfully);

                onServiceStarting();
                Assert.False(entries.TryTake(out entry, 500));
            }
        }

        [Fact] // emergency key combos written through the service are read back from the driver's settings
        public void EmergencyKeyCombosRoundTripOverPipe()
        {
            using (var service = new ServiceFixture())
            {
                var keyboard = service.Proxy<IGarmeVanServiceKeyboardDriver>();
                var combo = new KeyCombo();
                combo.Keys[0] = ScanCode.Control;
                combo.Keys[1] = ScanCode.F12;
                keyboard.EmergencyKeyCombos = new[] { combo, new KeyCombo() };
                Assert.Equal(combo, keyboard.EmergencyKeyCombos[0]);
                Assert.False(keyboard.IsGarmeVanDriverActive);
            }
        }

        [Fact] // stop: the service stopping ends a running GarmeVan process
        public void ServiceStoppingEndsRunningRuntime()
        {
            var exe = Path.Combine(Path.GetTempPath(), "gv-" + Guid.NewGuid().ToString("N"), "GarmeVan");
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            File.Copy("/bin/sleep", exe);
            using (var runtimeProcess = Process.Start(exe, "60"))
            using (var service = new ServiceFixture())
            {
                var runtime = service.Resolve<IGarmeVanServiceRuntime>();
                runtime.GetType().GetMethod("OnServiceStopping").Invoke(runtime, null);
                Assert.True(runtimeProcess.WaitForExit(5000));
            }
            Directory.Delete(Path.GetDirectoryName(exe), true);
        }
    }
}
