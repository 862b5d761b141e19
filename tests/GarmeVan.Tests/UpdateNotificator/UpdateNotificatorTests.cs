using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GarmeVan.Tests.UpdateNotificator
{
    public class UpdateNotificatorTests
    {
        [Fact]
        public void MainWaitsForShellToExit()
        {
            // A process named GarmeVan.Shell: a copy of sleep under that name (started by the test, so Mono can wait on it).
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var shell = Path.Combine(dir, "GarmeVan.Shell");
            File.Copy("/bin/sleep", shell);
            Process.Start("chmod", "+x " + shell).WaitForExit();
            var child = Process.Start(shell, "1.5");
            System.Threading.Thread.Sleep(300);

            System.Reflection.Assembly.Load("UpdateNotificator").EntryPoint.Invoke(null, new object[] { new string[0] });

            Assert.True(child.HasExited);
        }
    }
}
