using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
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
        [Fact] // 004-J19: machine shell replacement set and read back over the service pipe (registry)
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

        [Fact] // 004-J11: the privileged file system writes, lists and reads for a client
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

        [Fact] // 004-J23: a client's log entry reaches the service's log sink; the minimum level filters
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
    }
}
