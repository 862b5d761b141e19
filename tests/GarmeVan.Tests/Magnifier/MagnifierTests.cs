using System;
using System.Threading;
using GarmeVan.Common.Module;
using GarmeVan.Magnifier;
using JsonRPC.Windows.NetPipes;
using Xunit;

namespace GarmeVan.Tests.Magnifier
{
    public class MagnifierTests
    {
        // 035-J1: the magnifier process serves one MagnificationSystem on MessageServerNames.Magnifier (as its Main);
        // the runtime's proxy sets the lens values, which are kept within bounds and announced back.
        [Fact]
        public void ServedMagnificationKeepsBoundedStateAndRaisesEvents()
        {
            var magnification = new MagnificationSystem();
            using (var server = NetPipeServer.MessageServer(MessageServerNames.Magnifier))
            {
                server.Handler.RegisterInstance(magnification);
                server.Start();
                using (var client = NetPipeClient.MessageClient(MessageServerNames.Magnifier, "GarmeVan.Magnification.Ping"))
                {
                    Assert.True(client.Start(5000, false));
                    var proxy = client.GetProxy<IMagnification>();
                    int size = -1;
                    proxy.WindowSizeChanged += s => size = s;

                    proxy.ShowWindow = false;
                    proxy.WindowSize = 0;
                    proxy.Factor = 0.01f;

                    Assert.False(magnification.ShowWindow);
                    Assert.Equal(1, magnification.WindowSize);
                    Assert.Equal(0.1f, proxy.Factor);
                    for (var i = 0; i < 100 && size == -1; i++) Thread.Sleep(50);
                    Assert.Equal(1, size);
                    Assert.False(proxy.Enabled);
                }
            }
        }

        // 035-J2/J3: enabling the magnifier reaches the Windows magnification API (absent here: the host's edge).
        [Fact]
        public void EnablingReachesMagnificationApi()
        {
            var magnification = new MagnificationSystem { ShowWindow = false };
            Assert.Throws<DllNotFoundException>(() => magnification.Enabled = true);
        }
    }
}
