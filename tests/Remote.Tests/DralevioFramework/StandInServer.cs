using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Buffers;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Net.Hubs;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Serialization;

namespace Remote.Tests.DralevioFramework
{
    // Stand-in for the remote management server (not in the repo), built from 014's own server side:
    // WebSocketServer (HttpListener, Basic) + Hub + one MessageBus per accepted machine.
    public sealed class StandInServer : IAsyncDisposable, ISecurityPolicy<HttpListenerContext>, IHubClientProcessorFactory<IHubClient>
    {
        public static readonly MessageBinarySerializer<MessageRequest, MessageResponse> Serializer =
            new MessageBinarySerializer<MessageRequest, MessageResponse>(NewtonsoftJsonTextSerializer.CreateCamelCase(ignoreDefaultValues: false));

        public readonly BlockingCollection<MessageBus> Buses = new BlockingCollection<MessageBus>();
        public readonly Hub Hub;
        public readonly Uri Uri;

        public StandInServer()
        {
            var port = FreePort();
            Uri = new Uri($"ws://127.0.0.1:{port}/codeservices");
            var server = new WebSocketServer(LoggerFactory.Default, new WebSocketConnectionFactory(TaskScheduler.Default, UnbufferedArrayPool<byte>.Default),
                this, AuthenticationSchemes.Basic, $"http://127.0.0.1:{port}/codeservices/");
            Hub = new Hub(server, this, new HubClientFactory());
        }

        public static int FreePort() => PortHelper.GetNextUnusedTcpPort(Random.Shared.Next(30000, 60000), 100);

        public static ICredentials Machine(Guid guid) => CredentialsHelper.CreateMachineNetworkCredentials(guid, new byte[] { 7 });

        public Task StartAsync() => Hub.StartAsync(CancellationToken.None);

        public MessageBus NextBus() => Buses.TryTake(out var bus, 10000) ? bus : throw new TimeoutException("no machine connected");

        Task<ISecurityContext> ISecurityPolicy<HttpListenerContext>.AuthenticateAsync(HttpListenerContext context, CancellationToken token)
        {
            var identity = (HttpListenerBasicIdentity)context.User.Identity;
            if (!CredentialsHelper.IsMachineCredentials(identity))
                throw new AuthenticationException(HttpStatusCode.Unauthorized, "machine credentials required");
            var machine = CredentialsHelper.CreateMachineCredentials(identity, context.Request.RemoteEndPoint);
            return Task.FromResult<ISecurityContext>(new MachineContext(machine.Guid.GetHashCode()));
        }

        IHubClientProcessor<IHubClient> IHubClientProcessorFactory<IHubClient>.Create(IHubClient client, ISecurityContext context)
        {
            var link = new SenderAndReceiver(LoggerFactory.Default, ((HubClient)client).Connection);
            var bus = new MessageBus(LoggerFactory.Default, link, link, Serializer);
            Buses.Add(bus);
            return new HubClientProcessorBase(LoggerFactory.Default.Create("machine"), context, client, bus);
        }

        public async ValueTask DisposeAsync()
        {
            await Hub.StopAsync(CancellationToken.None);
            await Hub.DisposeAsync();
        }

        public sealed class MachineContext : SecurityContext, IIdentifable
        {
            public MachineContext(int clientId) : base(LoggerFactory.Default) => ClientId = clientId;

            public int ClientId { get; }
        }
    }

    public sealed class QuickReconnect : IReconnectPolicy
    {
        public TimeSpan GetReconnectDelay(TimeSpan lastReconnectDelay, ConnectingFailedReason reason) => TimeSpan.FromMilliseconds(100);
    }
}
