using System;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Net.Messaging;
using WebSocketClient = Dralevio.Framework.Net.Messaging.Net50.WebSocketClient;
using Xunit;

namespace Remote.Tests.DralevioFramework
{
    // The request/response bus over 045's WebSocket client, as 007's ClientSession joins them.
    public class BusTests
    {
        internal static MessageBus ClientBus(Uri uri, Guid machine, out WebSocketClient client)
        {
            client = new WebSocketClient(LoggerFactory.Default, uri, false, new QuickReconnect(), StandInServer.Machine(machine));
            return new MessageBus(LoggerFactory.Default, client, client, StandInServer.Serializer);
        }

        internal static async Task WaitUntilAsync(Func<bool> condition)
        {
            for (var i = 0; i < 200 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        [Fact]
        public async Task RequestGetsTheServersResponseAndErrorsBecomeServerExceptions()
        {
            await using var server = new StandInServer();
            await server.StartAsync();
            var bus = ClientBus(server.Uri, Guid.NewGuid(), out var client);
            await bus.StartAsync();
            var serverBus = server.NextBus();
            serverBus.RequestReceivedAsync += request => serverBus.SendAsync(MessageResponse.Create(request,
                request.Content == "fail" ? MessageResponseStatus.Error : MessageResponseStatus.Ok, "echo " + request.Content));
            await WaitUntilAsync(() => bus.IsActive);

            var response = await bus.SendAsync(new MessageRequest(0x1000001, "hint", "addr", "echo", "hello"), CancellationToken.None);

            Assert.Equal(("echo hello", "echo", "addr"), (response.Content, response.Target, response.Address));
            var error = await Assert.ThrowsAsync<ServerException>(() => bus.SendAsync(new MessageRequest(2, null, null, "echo", "fail"), CancellationToken.None));
            Assert.Equal(MessageResponseStatus.Error, error.Status);
            await bus.StopAsync();
        }

        [Fact]
        public async Task SendingWhileDisconnectedThrowsNotConnected()
        {
            var bus = ClientBus(new Uri("ws://127.0.0.1:9/none"), Guid.NewGuid(), out _);
            await Assert.ThrowsAsync<NotConnectedException>(() => bus.SendAsync(new MessageRequest(1, null, null, "t"), CancellationToken.None));
        }

        [Fact]
        public async Task IncomingRequestsAreRaisedOnTheClient()
        {
            await using var server = new StandInServer();
            await server.StartAsync();
            var bus = ClientBus(server.Uri, Guid.NewGuid(), out _);
            var received = new TaskCompletionSource<MessageRequest>();
            bus.RequestReceivedAsync += r => { received.TrySetResult(r); return Task.CompletedTask; };
            await bus.StartAsync();
            var serverBus = server.NextBus();
            await WaitUntilAsync(() => serverBus.IsActive && bus.IsActive);

            _ = serverBus.SendAsync(new MessageRequest(9, null, "a", "jsonRpc", "{}"), CancellationToken.None);

            var request = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal((9, "jsonRpc", "{}"), (request.Id, request.Target, request.Content));
            await bus.StopAsync();
        }
    }
}
