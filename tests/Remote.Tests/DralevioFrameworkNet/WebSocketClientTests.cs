using System;
using System.Net;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Net.Messaging.Net50;
using Remote.Tests.DralevioFramework;
using Xunit;

namespace Remote.Tests.DralevioFrameworkNet
{
    // The WebSocket transport to the management server (its bus round trip runs in DralevioFramework/BusTests).
    public class WebSocketClientTests
    {
        [Fact]
        public async Task RefusedCredentialsAreReportedAsNotAuthorizedAndRetried()
        {
            await using var server = new StandInServer();
            await server.StartAsync();
            var client = new WebSocketClient(LoggerFactory.Default, server.Uri, false, new QuickReconnect(), new NetworkCredential("password:ann", "x"));
            var failures = 0;
            var failed = new TaskCompletionSource<(ConnectingFailedReason, string)>();
            client.ConnectingFailedAsync += (reason, text) =>
            {
                if (++failures == 2) failed.TrySetResult((reason, text));
                return Task.CompletedTask;
            };

            await client.StartReceivingAsync();
            var (why, _) = await failed.Task.WaitAsync(TimeSpan.FromSeconds(20));
            await client.StopReceivingAsync();

            Assert.Equal(ConnectingFailedReason.NotAuthorized, why);
            Assert.False(client.IsConnected);
        }
    }
}
