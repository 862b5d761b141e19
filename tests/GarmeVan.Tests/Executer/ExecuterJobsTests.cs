using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace GarmeVan.Tests.Executer
{
    public class ExecuterJobsTests
    {
        [Fact]
        public void ChildSubscribesToShouldExitOnItsExecuterPipe()
        {
            var subscribed = new TaskCompletionSource<bool>();
            var executer = new GarmeVan.Executer.Executer();
            Process child = null;
            try
            {
                executer.Handler.RequestReceived += request => { if (request.Method == "garmeVan.executer.shouldExit.__registerCallback") subscribed.TrySetResult(true); };
                var name = (string)typeof(GarmeVan.Executer.Executer).GetField("Name", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(executer);

                // Executer.Start's watchdog looks up child processes through WMI, which Mono lacks: the child is
                // started here as that watchdog starts it (from the build output: xunit loads shadow copies).
                // It then waits for its ponger's hidden pipe name, so it stays connected until it is killed.
                var exe = new Uri(typeof(GarmeVan.Executer.Executer).Assembly.CodeBase).LocalPath;
                child = Process.Start(new ProcessStartInfo(exe, name + " TypeName=\"T\" MethodName=\"M\"") { UseShellExecute = false });

                Assert.True(subscribed.Task.Wait(60000), "the child did not reach its host");
            }
            finally
            {
                executer.Dispose();
                if (child != null && !child.HasExited)
                    child.Kill();
            }
        }
    }
}
