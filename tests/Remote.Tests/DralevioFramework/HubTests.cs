using System;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Security;
using Remote.Tests.DralevioFrameworkNet;
using Xunit;

namespace Remote.Tests.DralevioFramework
{
    // The framework's own WebSocketClient, and Hub over WebSocketServer.
    public class HubTests
    {
        [Fact]
        public async Task FrameworkWebSocketClientCarriesTheBusAndReportsRefusedCredentials()
        {
            await using var server = new StandInServer();
            await server.StartAsync();
            var client = new WebSocketClient(LoggerFactory.Default, server.Uri, new QuickReconnect(), StandInServer.Machine(Guid.NewGuid()));
            var connected = new TaskCompletionSource();
            client.Connected += () => connected.TrySetResult();
            var bus = new MessageBus(LoggerFactory.Default, client, client, StandInServer.Serializer);
            await bus.StartAsync();
            var serverBus = server.NextBus();
            serverBus.RequestReceivedAsync += r => serverBus.SendAsync(MessageResponse.Create(r, MessageResponseStatus.Ok, r.Content + "!"));
            await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await BusTests.WaitUntilAsync(() => bus.IsActive);

            Assert.Equal("hi!", (await bus.SendAsync(new MessageRequest(3, null, null, "t", "hi"), CancellationToken.None)).Content);
            await bus.StopAsync();

            var refused = new WebSocketClient(LoggerFactory.Default, server.Uri, new QuickReconnect(), new System.Net.NetworkCredential("password:ann", "x"));
            var failed = new TaskCompletionSource<ConnectingFailedReason>();
            refused.ConnectingFailedAsync += (reason, text) => { failed.TrySetResult(reason); return Task.CompletedTask; };
            await refused.StartReceivingAsync();
            await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.False(refused.IsConnected);
            await refused.StopReceivingAsync();
        }

        [Fact]
        public async Task PlainHttpRequestIsRefusedWithTheSchemaCodeAndText()
        {
            await using var server = new StandInServer();
            await server.StartAsync();
            using var http = new System.Net.Http.HttpClient(new System.Net.Http.HttpClientHandler { Credentials = StandInServer.Machine(Guid.NewGuid()) });

            var response = await http.GetAsync(server.Uri.ToString().Replace("ws:", "http:") + "/");

            Assert.Equal((System.Net.HttpStatusCode.NotFound, AppCodes.ERR_CLIENT_SCHEMA, "text/plain"),
                (response.StatusCode, response.ReasonPhrase, response.Content.Headers.ContentType.MediaType));
            Assert.Equal(Messages.Error_NotASecurityPacket, await response.Content.ReadAsStringAsync());
        }

        [Fact] // a client whose connection is still being handled does not keep the next client from connecting
        public async Task SlowConnectionHandlerDoesNotHoldBackTheNextClient()
        {
            var port = StandInServer.FreePort();
            var uri = new Uri($"ws://127.0.0.1:{port}/codeservices");
            var server = new WebSocketServer(LoggerFactory.Default, new WebSocketConnectionFactory(TaskScheduler.Default, Dralevio.Framework.Buffers.UnbufferedArrayPool<byte>.Default),
                new AllowingAllSecurityPolicy<System.Net.HttpListenerContext>(), System.Net.AuthenticationSchemes.Anonymous, $"http://127.0.0.1:{port}/codeservices/");
            var release = new TaskCompletionSource();
            var accepted = 0;
            server.ConnectionAcceptedAsync += async e => { if (Interlocked.Increment(ref accepted) == 1) await release.Task; };
            await server.StartAsync(CancellationToken.None);
            using var first = new System.Net.WebSockets.ClientWebSocket();
            await first.ConnectAsync(uri, CancellationToken.None);
            await BusTests.WaitUntilAsync(() => accepted == 1);

            using var second = new System.Net.WebSockets.ClientWebSocket();
            await second.ConnectAsync(uri, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(10));

            await BusTests.WaitUntilAsync(() => accepted == 2);
            release.SetResult();
            await server.StopAsync(CancellationToken.None);
        }

        [Fact]
        public async Task SecondConnectionOfAKnownClientFailsTheOldOneAndIsClosed()
        {
            await using var server = new StandInServer();
            var created = 0;
            var closed = new TaskCompletionSource<IHubClientProcessor<IHubClient>>();
            server.Hub.ConnectionCreated += p => Interlocked.Increment(ref created);
            server.Hub.ConnectionClosed += p => closed.TrySetResult(p);
            await server.StartAsync();
            var machine = Guid.NewGuid();
            var first = BusTests.ClientBus(server.Uri, machine, out _);
            await first.StartAsync();
            server.NextBus();
            await BusTests.WaitUntilAsync(() => first.IsActive && created == 1);

            var second = BusTests.ClientBus(server.Uri, machine, out _);
            await second.StartAsync();

            var gone = await closed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.True(gone.IsShuttingDown);
            Assert.Equal(1, created);
            await BusTests.WaitUntilAsync(() => !first.IsActive);
            await first.StopAsync();
            await second.StopAsync();
        }
    
        [Fact]
        public async Task CouplingProcessorRelaysBothWaysAndFailsWhenTheServerSideCloses()
        {
            var (server, port) = TcpServerTests.NewServer();
            var accepted = new System.Collections.Concurrent.BlockingCollection<IHubConnection>();
            server.ConnectionAcceptedAsync += e => { accepted.Add(e.Connection); return Task.CompletedTask; };
            await server.StartAsync(CancellationToken.None);
            var client = await TcpServerTests.ConnectAsync(port);
            var clientSide = accepted.Take();
            var upstream = await TcpServerTests.ConnectAsync(port);
            var serverSide = accepted.Take();
            var relay = new HubClientProcessorCouplingTwoConnections(new SecurityContext(LoggerFactory.Default), new HubClient(clientSide), clientSide, serverSide);
            var failed = new TaskCompletionSource();
            relay.FailedAsync += p => { failed.TrySetResult(); return Task.CompletedTask; };
            await relay.StartAsync();

            var atUpstream = TcpServerTests.NextTextAsync(upstream);
            await client.SendAsync(new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes("up")));
            Assert.Equal("up", await atUpstream);
            var atClient = TcpServerTests.NextTextAsync(client);
            await upstream.SendAsync(new ArraySegment<byte>(System.Text.Encoding.UTF8.GetBytes("down")));
            Assert.Equal("down", await atClient);

            await upstream.CloseAsync();
            await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await relay.StopAsync();
            await server.StopAsync(CancellationToken.None);
        }

        [Fact]
        public async Task FrameworkTcpConnectionReportsThePeersClose()
        {
            var port = StandInServer.FreePort();
            var server = new TcpSocketServer<IHubConnection>(new TcpSocketConnectionFactory(TaskScheduler.Default, Dralevio.Framework.Buffers.UnbufferedArrayPool<byte>.Default),
                new AllowingAllSecurityPolicy<System.Net.Sockets.Socket>(), new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, port));
            var accepted = new TaskCompletionSource<IHubConnection>();
            server.ConnectionAcceptedAsync += e => { accepted.TrySetResult(e.Connection); return Task.CompletedTask; };
            await server.StartAsync(CancellationToken.None);
            using var peer = new System.Net.Sockets.TcpClient();
            await peer.ConnectAsync(System.Net.IPAddress.Loopback, port);
            var connection = await accepted.Task.WaitAsync(TimeSpan.FromSeconds(10));
            var closed = new TaskCompletionSource<ClosedEventArgs>();
            connection.ClosedAsync += e => { closed.TrySetResult(e); return Task.CompletedTask; };
            await connection.StartReceivingAsync();

            peer.Close();

            await closed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            await connection.CloseAsync();
            await server.StopAsync(CancellationToken.None);
        }
    }
}
