using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Serialization;
using Xunit;

namespace Remote.Tests.DralevioFramework
{
    // The data-source pump over the bus. The program's subclass (017 JsonRpcDataSourceProcessor) stops at the
    // hidden StringPool, so the pump runs here through a plain subclass that sends each datum as it is.
    public class DataSourceTests
    {
        private sealed class TextPump : DataSourceProcessor<string, string>
        {
            public TextPump(IDataSourceMessageBus bus) : base(LoggerFactory.Default.Create("pump"), bus, NewtonsoftJsonTextSerializer.CreateCamelCase(),
                new SendingPolicy(TimeSpan.Zero, TimeSpan.FromMilliseconds(50), TimeSpan.FromMilliseconds(50), TimeSpan.FromHours(1), TimeSpan.FromHours(1)), TaskScheduler.Default) { }

            protected override object TransformToMessageRequestContentObject(IDataSource<string, string> source, string data) => data;
            protected override Type GetMessageResponseContentType(IDataSource<string, string> source) => typeof(string);
            protected override string GetMessageTarget(IDataSource<string, string> source) => source.Target;
            protected override string GetMessageAddress(IDataSource<string, string> source) => source.Address;
            protected override string GetMessageHint(string data) => data;

            protected override bool TryTransformToDataResultObject(IDataSource<string, string> source, object result, out TargetException ex, out string data)
            {
                data = (string)result;
                ex = data == "echo bad" ? new TargetException(source.Target, data, 99) : null;
                return ex == null;
            }
        }

        private sealed class Source : DataSourceBase<string, string>
        {
            private readonly Queue<string> data;
            public readonly ConcurrentQueue<string> Results = new ConcurrentQueue<string>();

            public Source(string target, params string[] data) : base(LoggerFactory.Default.Create("source"), target)
            {
                Target = target;
                this.data = new Queue<string>(data);
            }

            public override bool HasData { get { lock (data) return data.Count > 0; } }
            public override string Target { get; }
            public override string Address => "from-" + Target;
            public override bool TryGetData(out string value) { lock (data) return data.TryDequeue(out value); }
            public override Type GetResultType() => typeof(string);
            public override void DataProcessed(string result) => Results.Enqueue("ok " + result);
            public override void DataProcessingFailed(TargetException ex) => Results.Enqueue($"failed {ex.Code} {ex.TargetName}");
            public override void DataSendingFailed(Dralevio.Framework.Net.DataSources.SendingFailedException ex) => Results.Enqueue("not sent");
        }

        [Fact]
        public async Task RepliesReachTheirSourcesAndANotFoundTargetIsBlocked()
        {
            await using var server = new StandInServer();
            await server.StartAsync();
            var bus = BusTests.ClientBus(server.Uri, Guid.NewGuid(), out _);
            await bus.StartAsync();
            var serverBus = server.NextBus();
            var missingCalls = 0;
            serverBus.RequestReceivedAsync += r =>
            {
                if (r.Target == "missing") Interlocked.Increment(ref missingCalls);
                return serverBus.SendAsync(MessageResponse.Create(r, r.Target == "missing" ? MessageResponseStatus.NotFound : MessageResponseStatus.Ok,
                    r.Target == "missing" ? null : "\"echo " + r.Content.Trim('"') + "\""));
            };
            var echo = new Source("echo", "x", "bad");
            var missing = new Source("missing", "y", "z");
            var pump = new TextPump(bus);
            pump.Register(echo);
            pump.Register(missing);

            await pump.StartAsync();
            await BusTests.WaitUntilAsync(() => echo.Results.Count == 2 && missing.Results.Count == 1);
            await Task.Delay(300);
            await pump.StopAsync();

            Assert.Equal(new[] { "ok echo x", "failed 99 echo" }, echo.Results);
            Assert.Equal(new[] { $"failed {(int)MessageResponseStatus.ProcessingError} missing" }, missing.Results);
            Assert.Equal((1, true), (missingCalls, missing.HasData));
            await bus.StopAsync();
        }
    }
}
