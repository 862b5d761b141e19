// Stand-in for the remote management server that 007's WsClient talks to (a server that commands other machines; not in
// the repo): a plain server on this machine built from 014's own server side (WebSocketServer with Basic credentials at
// /codeservices, Hub, MessageBus with the binary frame) that answers the JSON-RPC 2.0 requests of the client's data
// sources and commands, and pushes requests (server jobs) to a connected machine. It knows no hidden name: a method it
// does not know gets the JSON-RPC error "method not found"; as a licence server it always refuses.
using System;
using System.Collections.Concurrent;
using System.Linq;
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
using Newtonsoft.Json.Linq;

namespace ManagementServer
{
    public sealed class ManagementServer : IAsyncDisposable, ISecurityPolicy<HttpListenerContext>, IHubClientProcessorFactory<IHubClient>
    {
        private static readonly MessageBinarySerializer<MessageRequest, MessageResponse> Serializer =
            new MessageBinarySerializer<MessageRequest, MessageResponse>(NewtonsoftJsonTextSerializer.CreateCamelCase(ignoreDefaultValues: false));

        private readonly Hub hub;
        private int nextId;

        /// <summary>Every request received: target, hint and the JSON-RPC params.</summary>
        public readonly ConcurrentQueue<(string Target, string Hint, JToken Params)> Received = new ConcurrentQueue<(string, string, JToken)>();

        /// <summary>The buses of the machines connected, newest last.</summary>
        public readonly BlockingCollection<MessageBus> Machines = new BlockingCollection<MessageBus>();

        /// <summary>Counter definitions handed to machines that ask for theirs ({categoryName, counterName, instanceName, queryIntervalInSeconds}).</summary>
        public JArray CounterDefinitions = new JArray();

        /// <summary>Statistics streams handed to machines that ask for theirs ({name, valueType}).</summary>
        public JArray StreamDefinitions = new JArray();

        public ManagementServer(string host, int port)
        {
            Uri = new Uri($"ws://{host}:{port}/codeservices");
            var server = new WebSocketServer(LoggerFactory.Default, new WebSocketConnectionFactory(TaskScheduler.Default, UnbufferedArrayPool<byte>.Default),
                this, AuthenticationSchemes.Basic, $"http://{host}:{port}/codeservices/");
            hub = new Hub(server, this, new HubClientFactory());
        }

        public Uri Uri { get; }

        public static async Task Main(string[] args)
        {
            // Host and port from the arguments (default: this machine, 8080); the client's registration names the same.
            await using var server = new ManagementServer(args.Length > 0 ? args[0] : "localhost", args.Length > 1 ? int.Parse(args[1]) : 8080);
            await server.StartAsync();
            Console.WriteLine("Management server stand-in at " + server.Uri + ". Press Enter to stop.");
            Console.ReadLine();
        }

        public Task StartAsync() => hub.StartAsync(CancellationToken.None);

        /// <summary>Sends a JSON-RPC request (e.g. a server job) to a machine and returns the response's content.</summary>
        public async Task<string> SendAsync(MessageBus machine, string target, string method, params object[] parameters)
        {
            var id = Interlocked.Increment(ref nextId);
            var content = new JObject { ["jsonrpc"] = "2.0", ["id"] = id, ["method"] = method, ["params"] = JArray.FromObject(parameters) };
            var response = await machine.SendAsync(new MessageRequest(id, method, null, target, content.ToString()), CancellationToken.None);
            return response.Content;
        }

        Task<ISecurityContext> ISecurityPolicy<HttpListenerContext>.AuthenticateAsync(HttpListenerContext context, CancellationToken token)
        {
            var identity = (HttpListenerBasicIdentity)context.User.Identity;
            if (CredentialsHelper.IsMachineCredentials(identity))
                return Task.FromResult<ISecurityContext>(new Caller(CredentialsHelper.CreateMachineCredentials(identity, context.Request.RemoteEndPoint).Guid.GetHashCode()));
            if (CredentialsHelper.IsUserCredentials(identity))
                return Task.FromResult<ISecurityContext>(new Caller(identity.Name.GetHashCode()));
            throw new AuthenticationException(HttpStatusCode.Unauthorized, "unknown registration");
        }

        IHubClientProcessor<IHubClient> IHubClientProcessorFactory<IHubClient>.Create(IHubClient client, ISecurityContext context)
        {
            var link = new SenderAndReceiver(LoggerFactory.Default, ((HubClient)client).Connection);
            var bus = new MessageBus(LoggerFactory.Default, link, link, Serializer);
            bus.RequestReceivedAsync += request => bus.SendAsync(Answer(request));
            Machines.Add(bus);
            return new HubClientProcessorBase(LoggerFactory.Default.Create("machine"), context, client, bus);
        }

        private MessageResponse Answer(MessageRequest request)
        {
            var call = JObject.Parse(request.Content);
            var parameters = call["params"] as JArray ?? new JArray();
            Received.Enqueue((request.Target, request.Hint, parameters));
            var reply = new JObject { ["jsonrpc"] = "2.0", ["id"] = call["id"] };
            var result = Result(request.Target, parameters);
            if (result is null)
                reply["error"] = new JObject { ["code"] = request.Target == "RegistrationVerify" ? -32004 : -32601, ["message"] = request.Target == "RegistrationVerify" ? "not licensed" : "method not found" };
            else
                reply["result"] = result;
            return MessageResponse.Create(request, MessageResponseStatus.Ok, reply.ToString());
        }

        // The answer of each target the client sends to (007 Names, targets and commands); null where there is none.
        private JToken Result(string target, JArray parameters)
        {
            switch (target)
            {
                case "SystemClock":
                    return new JObject { ["intervalInSeconds"] = 300, ["currentTimeUtc"] = DateTime.UtcNow };
                case "Config":
                    return new JObject();
                case "PerformanceCounters":
                    return new JObject { ["definitions"] = CounterDefinitions };
                case "StatisticsDefinitions":
                    return new JObject { ["definitions"] = StreamDefinitions };
                case "SessionEvents":
                case "StatisticSendDataCommand":
                case "CounterDataCommand":
                case "JobResult":
                case "DiskInfo":
                case "WmiInstances":
                case "LogMessages":
                case "Vortex":
                    return new JObject { ["count"] = parameters.Sum(p => p is JArray items ? items.Count : 1) };
                default:
                    return null;
            }
        }

        public async ValueTask DisposeAsync()
        {
            await hub.StopAsync(CancellationToken.None);
            await hub.DisposeAsync();
        }

        private sealed class Caller : SecurityContext, IIdentifable
        {
            public Caller(int clientId) : base(LoggerFactory.Default) => ClientId = clientId;

            public int ClientId { get; }
        }
    }
}
