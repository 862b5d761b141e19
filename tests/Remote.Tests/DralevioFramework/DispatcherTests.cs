using System;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.JsonRpc;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Net.Messaging.Targets;
using Dralevio.Framework.Net.Security;
using Dralevio.Framework.Serialization;
using Newtonsoft.Json.Linq;
using Remote.Tests.JsonRpc;
using Xunit;

namespace Remote.Tests.DralevioFramework
{
    // TargetDispatcher serves the server's requests, wired as 007's ConnectionJobHost does.
    public class DispatcherTests
    {
        private static async Task<(MessageBus server, TargetDispatcher<MessageRequest, MessageResponse> dispatcher, MessageBus client)> ConnectAsync(
            StandInServer server, TargetRegistry registry, Func<bool> busy)
        {
            await server.StartAsync();
            var client = BusTests.ClientBus(server.Uri, Guid.NewGuid(), out _);
            var dispatcher = new TargetDispatcher<MessageRequest, MessageResponse>(client, new SecurityContext(LoggerFactory.Default),
                new TargetSelectorByName(registry), new MessageResponseFactory(), new MessageContextCreator(), TaskScheduler.Default, busy);
            await client.StartAsync();
            await dispatcher.StartAsync();
            var serverBus = server.NextBus();
            await BusTests.WaitUntilAsync(() => serverBus.IsActive);
            return (serverBus, dispatcher, client);
        }

        private static MessageRequest JsonRpc(int id, string target, string method, params object[] args) =>
            new MessageRequest(id, null, "reply-to", target, JsonRpcTargetTests.Text.Serialize(new Request { Id = id, Method = method, Params = args }));

        [Fact]
        public async Task JsonRpcRequestIsAnsweredOkAndAcknowledged()
        {
            await using var server = new StandInServer();
            var target = JsonRpcTargetTests.CreateTarget();
            var registry = new TargetRegistry(target.Target);
            registry.Register(target, JsonRpcTarget.CreateSerializer(JsonRpcTargetTests.Text), JsonRpcTarget.CreateDeserializer(JsonRpcTargetTests.Text), 2);
            var (serverBus, dispatcher, client) = await ConnectAsync(server, registry, () => false);
            var acknowledged = new TaskCompletionSource<object>();
            dispatcher.RequestAcknowledged += (input, output) => acknowledged.TrySetResult(output);

            var response = await serverBus.SendAsync(JsonRpc(77, "jsonRpc", "math", 1, new { x = 2 }), CancellationToken.None);

            Assert.Equal((MessageResponseStatus.Ok, "reply-to"), (response.Status, response.Address));
            Assert.Equal(3, (int)JObject.Parse(response.Content)["result"]["value"]);
            Assert.IsAssignableFrom<Response>(await acknowledged.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            await client.StopAsync();
        }

        [Fact]
        public async Task UnknownTargetIsNotFoundUnreadableInputIsAnErrorAndABusyHostAnswersBusy()
        {
            await using var server = new StandInServer();
            var busy = false;
            var registry = new TargetRegistry();
            registry.Register(JsonRpcTargetTests.CreateTarget(), JsonRpcTarget.CreateSerializer(JsonRpcTargetTests.Text), JsonRpcTarget.CreateDeserializer(JsonRpcTargetTests.Text), 2);
            var (serverBus, _, client) = await ConnectAsync(server, registry, () => busy);

            var notFound = await Assert.ThrowsAsync<ServerException>(() => serverBus.SendAsync(JsonRpc(1, "other", "math", 1), CancellationToken.None));
            var error = await Assert.ThrowsAsync<ServerException>(() => serverBus.SendAsync(new MessageRequest(3, null, null, "jsonRpc", "not json"), CancellationToken.None));
            busy = true;
            var busyError = await Assert.ThrowsAsync<ServerException>(() => serverBus.SendAsync(JsonRpc(2, "jsonRpc", "math", 1, 2), CancellationToken.None));

            Assert.Equal((MessageResponseStatus.NotFound, MessageResponseStatus.Error, MessageResponseStatus.Busy), (notFound.Status, error.Status, busyError.Status));
            await client.StopAsync();
        }
    }
}
