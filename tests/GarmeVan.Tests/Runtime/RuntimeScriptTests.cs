using System;
using System.Reflection;
using System.Threading.Tasks;
using DryIoc;
using GarmeVan.Common.Module;
using JsonRPC;
using JsonRPC.Windows.NetPipes;
using Xunit;
using Module = GarmeVan.Runtime.Module;

namespace GarmeVan.Tests.Runtime
{
    public class RuntimeScriptTests
    {
        /// <summary>
        /// StartRuntimeScript starts the RuntimeScript and waits for its Ready() on the runtime's pipe. There is no
        /// Electron here, so the watchdog's start fails (the system session is not begun, so that exit counts as expected);
        /// the test then calls Ready() as the RuntimeScript process does.
        /// </summary>
        [Fact]
        public async Task ReadyOverTheRuntimePipeCompletesStartup()
        {
            using var host = new RuntimeHost();
            host.Container.Resolve<MessageServer>().Start();
            var started = (Task<bool>)typeof(Module).GetMethod("StartRuntimeScript", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(host.Module, null);
            Assert.False(started.IsCompleted);
            using var script = NetPipeClient.MessageClient(MessageServerNames.Runtime, "RuntimeScript");
            Assert.True(script.Start(5000, true));
            script.Send("garmeVan.core.runtimeScript.ready");
            Assert.Same(started, await Task.WhenAny(started, Task.Delay(5000)));
            Assert.True(started.Result);
        }
    }
}
