using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Net;
using AllowingAllSecurityPolicy = Dralevio.Framework.Net.Hubs.AllowingAllSecurityPolicy<System.Net.Sockets.Socket>;
using IHubConnection = Dralevio.Framework.Net.Hubs.IHubConnection;
using Dralevio.Framework.Net.Hubs.Net50;
using Dralevio.Framework.Net.Net50;
using Dralevio.Framework.Buffers;
using Xunit;

namespace Remote.Tests.DralevioFrameworkNet
{
    // Async TCP server and connections, and the composed connection server, on loopback.
    public class TcpServerTests
    {
        internal static (TcpSocketServer<IHubConnection> server, int port) NewServer()
        {
            var port = Remote.Tests.DralevioFramework.StandInServer.FreePort();
            var factory = new TcpSocketConnectionFactory(TaskScheduler.Default, UnbufferedArrayPool<byte>.Default);
            return (new TcpSocketServer<IHubConnection>(factory, new AllowingAllSecurityPolicy(), new IPEndPoint(IPAddress.Loopback, port)), port);
        }

        internal static async Task<TcpSocketConnection> ConnectAsync(int port)
        {
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            await socket.ConnectAsync(IPAddress.Loopback, port);
            var connection = new TcpSocketConnection.Builder(socket).Build();
            await connection.StartSendingAsync();
            await connection.StartReceivingAsync();
            return connection;
        }

        internal static Task<string> NextTextAsync(IHubConnection connection)
        {
            var received = new TaskCompletionSource<string>();
            connection.BinaryMessageReceivedAsync += e => { received.TrySetResult(Encoding.UTF8.GetString(e.Data.Array, e.Data.Offset, e.Data.Count)); return Task.CompletedTask; };
            return received.Task.WaitAsync(TimeSpan.FromSeconds(10));
        }

        [Fact]
        public async Task AcceptedConnectionExchangesBytesAndReportsTheClose()
        {
            var (server, port) = NewServer();
            var accepted = new TaskCompletionSource<IHubConnection>();
            server.ConnectionAcceptedAsync += e => { accepted.TrySetResult(e.Connection); return Task.CompletedTask; };
            await server.StartAsync(CancellationToken.None);

            var client = await ConnectAsync(port);
            var serverSide = await accepted.Task.WaitAsync(TimeSpan.FromSeconds(10));
            var closed = new TaskCompletionSource<ClosedEventArgs>();
            serverSide.ClosedAsync += e => { closed.TrySetResult(e); return Task.CompletedTask; };
            var atServer = NextTextAsync(serverSide);
            await serverSide.StartSendingAsync();
            await serverSide.StartReceivingAsync();
            var atClient = NextTextAsync(client);

            await client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("ping")));
            Assert.Equal("ping", await atServer);
            await serverSide.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("pong")));
            Assert.Equal("pong", await atClient);

            await client.CloseAsync();
            Assert.False((await closed.Task.WaitAsync(TimeSpan.FromSeconds(10))).WasClean);
            await server.StopAsync(CancellationToken.None);
        }

        [Fact]
        public async Task ComposedServerForwardsEveryServersConnectionsAndStopsThemAll()
        {
            var (first, firstPort) = NewServer();
            var (second, secondPort) = NewServer();
            var composed = new ComposedConnectionServer<IHubConnection>(first, second);
            var count = 0;
            composed.ConnectionAcceptedAsync += e => { Interlocked.Increment(ref count); return Task.CompletedTask; };

            await composed.StartAsync(CancellationToken.None);
            Assert.True(first.IsRunning && second.IsRunning);
            await ConnectAsync(firstPort);
            await ConnectAsync(secondPort);
            for (var i = 0; i < 100 && count < 2; i++) await Task.Delay(50);
            await composed.StopAsync(CancellationToken.None);

            Assert.Equal(2, count);
            Assert.False(first.IsRunning || second.IsRunning || composed.IsRunning);
            await Assert.ThrowsAsync<SocketException>(() => ConnectAsync(secondPort));
        }
    }
}
