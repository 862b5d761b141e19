using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dralevio.Collections.SpecializedT;
using Dralevio.Common.LogMessages;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Net.DataSources;
using Dralevio.Framework.Net.Messaging;
using Dralevio.Framework.Serialization;
using Dralevio.Longinus.Client;
using Dralevio.Longinus.Client.Net;
using Dralevio.Longinus.Client.Net.WebSockets.Commands;
using Dralevio.Longinus.Client.Net.WebSockets.JsonRpc;
using Dralevio.Longinus.Client.Net.WebSockets.Messaging;
using Dralevio.Longinus.Client.PerformanceSystem;
using Dralevio.Longinus.Client.StatisticsSystem;
using Dralevio.Longinus.Common;
using Dralevio.Longinus.Common.Blackboard;
using GarmeVan.Remote.Client;
using Xunit;

namespace Remote.Tests.WebSockets
{
    // 007: what the client does with the management server's answers. Each answer is read as the transport reads it
    // (the command's result type through ClientSession's serializer). Sending stops at 017's hidden StringPool (every
    // ClientCommandData with items and the JSON-RPC pump's constructor call it), so no request leaves the client here.
    public class WebSocketsTests
    {
        private static readonly ITextSerializer Wire = NewtonsoftJsonTextSerializer.CreateCamelCase(ignoreDefaultValues: false);

        private static ClientCommandResult Answer(Type resultType, string json) => (ClientCommandResult)Wire.Deserialize(json, resultType);

        private sealed class Monitor : IPerformanceMonitor
        {
            public ICounterDefinition[] Counters { get; set; }
            public event Action<ICounterDefinition, ICounterSample> SampleAdded { add { } remove { } }
            public IEnumerable<ICounterData> GetCounterData() => Enumerable.Empty<ICounterData>();
        }

        private sealed class Clock : IOsHelper
        {
            public readonly List<DateTimeOffset> Set = new List<DateTimeOffset>();
            public int GetUpdateNotificationLevel() => 0;
            public void LogoffUser() { }
            public void Restart() { }
            public void Shutdown() { }
            public bool SetSystemTime(DateTimeOffset time) { Set.Add(time); return true; }
        }

        [Fact]
        public void ServerCounterDefinitionsReachTheMonitorWithMonitoredAppsNamed()
        {
            var monitor = new Monitor();
            var apps = new k_AppTracker();
            apps.Add(new k_ApplicationConfiguration { DisplayName = "Kiosk" });
            var command = new PerformanceCountersCommand(monitor, apps);

            command.ProcessResult(Answer(command.GetResultType(), "{\"definitions\":[" +
                "{\"categoryName\":\"Processor\",\"counterName\":\"% Processor Time\",\"instanceName\":\"_Total\",\"queryIntervalInSeconds\":5}," +
                $"{{\"categoryName\":\"{Names.InstrumentationCategoryName}\",\"counterName\":\"Frames\",\"instanceName\":\"0\"}}," +
                $"{{\"categoryName\":\"{Names.InstrumentationCategoryName}\",\"counterName\":\"Frames\",\"instanceName\":\"7\"}}]}}"));

            Assert.True(command.IsCompleted);
            Assert.Equal(new[] { "Processor/_Total/5", "GarmeVan Instrumentation/Kiosk/0" },
                monitor.Counters.Select(c => $"{c.CategoryName}/{c.InstanceName}/{c.QueryInterval.TotalSeconds}"));
        }

        [Fact]
        public void ServerStatisticsStreamsAreDefinedOnce()
        {
            var statistics = new k_StatisticsManager();
            statistics.AddDefinition(new k_StreamDefinition { Name = "visits", ValueType = e_StatisticsValueType.Int32 });
            var command = new StatisticsDefinitionsCommand(statistics);

            command.ProcessResult(Answer(command.GetResultType(), "{\"definitions\":[{\"name\":\"visits\",\"valueType\":11},{\"name\":\"uptime\",\"valueType\":21}]}"));

            Assert.Equal(new[] { "uptime:Double", "visits:Int32" }, statistics.GetDefinitions().Select(d => $"{d.Name}:{d.ValueType}").OrderBy(s => s));
        }

        [Fact] // the server's log filter survives a restart
        public void LogFilterFromTheServerIsKeptOnTheBlackboard()
        {
            var board = new k_BlackboardManager();
            new LogFilterProvider(board, NewtonsoftJsonTextSerializer.CreateDefault(false)).Configure(500, 5000, new[] { "Net" }, new[] { e_LogLevel.Debug });

            var restarted = new LogFilterProvider(board, NewtonsoftJsonTextSerializer.CreateDefault(false));

            Assert.Equal((500, 5000), (restarted.GetMaxEntries(), restarted.GetMaxTotalSize()));
            Assert.NotNull(restarted.GetFilter());
        }

        [Fact]
        public void ServerToClientChangesAreAppliedWithTheirTypes()
        {
            var board = new k_BlackboardManager();
            var command = new BlackboardSyncCommand(LoggerFactory.Default, board, k_ClassPath<CtS>.FP, k_ClassPath<StC>.FP);

            command.ProcessResult(Answer(command.GetResultType(), "{\"stcVersion\":0,\"values\":[" +
                "{\"key\":\"Name\",\"type\":\"String\",\"value\":\"kiosk 1\",\"expirationTime\":\"9999-01-01T00:00:00Z\"}," +
                "{\"key\":\"Ids\",\"type\":\"Int32[]\",\"value\":[1,2],\"expirationTime\":\"9999-01-01T00:00:00Z\"}]}"));

            Assert.True(command.IsCompleted);
            Assert.Equal("kiosk 1", IBlackboardManagerExt.GetItem(board, "StC.Name").Value);
            Assert.Equal(new[] { 1, 2 }, IBlackboardManagerExt.GetItem(board, "StC.Ids").Value);
        }

        [Fact] // the server's time is handed to the host only when the clock is off by more than a minute
        public void ServerTimeIsSetOnlyWhenTheClockIsOffByOverAMinute()
        {
            var clock = new Clock();
            var source = new SystemTimeSource(LoggerFactory.Default, clock);
            var far = DateTimeOffset.UtcNow.AddHours(2);

            source.DataProcessed(Answer(source.GetResultType(), $"{{\"intervalInSeconds\":30,\"currentTimeUtc\":\"{DateTimeOffset.UtcNow.AddSeconds(20):O}\"}}"));
            source.DataProcessed(Answer(source.GetResultType(), $"{{\"intervalInSeconds\":600,\"currentTimeUtc\":\"{far:O}\"}}"));

            Assert.Equal(new[] { far.UtcDateTime }, clock.Set.Select(t => t.UtcDateTime));
        }

        [Fact] // the stop job forces the licence verification and finishes
        public async Task StopJobForcesTheLicenceVerification()
        {
            var creator = new ClientJobCreator();
            var licence = new LicenseDataSource(LoggerFactory.Default, null, "SessionEventStorage.dat", () => null);
            licence.ForceRefreshIn(TimeSpan.FromHours(1), false);
            creator.SetJobContext(licence);
            var job = creator.Create(StopJob.JobName);

            await job.Command(NonFunctionalSuspender.Default, e_JobCommands.Handle);

            Assert.Equal(e_JobExecutionState.Finished, job.State);
            Assert.True(licence.NextDataTime <= TimeSpan.Zero);
        }
        [Fact] // reconnect delays
        public void ReconnectWaitsLongerWhenBusyAndNeverBeyondTwentyMinutes()
        {
            var policy = new ReconnectPolicy();

            Assert.Equal(TimeSpan.FromMinutes(60), policy.GetReconnectDelay(TimeSpan.Zero, ConnectingFailedReason.ClientAlreadyConnected));
            Assert.Equal(TimeSpan.FromMinutes(5), policy.GetReconnectDelay(TimeSpan.Zero, ConnectingFailedReason.ClientDisconnected));
            Assert.InRange(policy.GetReconnectDelay(TimeSpan.Zero, ConnectingFailedReason.ServerError), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(4));
            Assert.Equal(TimeSpan.FromMinutes(20), policy.GetReconnectDelay(TimeSpan.FromMinutes(25), ConnectingFailedReason.OperationTimedOut));
        }

        [Fact] // a server error that names a retry time in seconds is retried then, any other as the base policy says
        public void ServerErrorRetriesAfterTheSecondsItNames()
        {
            ISendingPolicy policy = new ServerRetryPolicy(TimeSpan.Zero, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(60), TimeSpan.FromSeconds(600));

            Assert.Equal(TimeSpan.FromSeconds(45), policy.OnServerError(new ServerException(MessageResponseStatus.Error, "45"), "SessionEvents"));
            Assert.Equal(((SendingPolicy)policy).OnServerError(new ServerException(MessageResponseStatus.Busy, "soon"), "SessionEvents"),
                policy.OnServerError(new ServerException(MessageResponseStatus.Busy, "soon"), "SessionEvents"));
        }

        [Fact] // the answer to a command that timed out after it was sent does not complete the next command
        public async Task LateAnswerDoesNotCompleteTheNextCommand()
        {
            var source = new Dralevio.Longinus.Client.Net.WebSockets.DataSource.OneCommandSyncDataSource(LoggerFactory.Default, TimeSpan.FromMilliseconds(300), System.Threading.CancellationToken.None);
            var first = source.AddCommandAsync(new PerformanceCountersCommand(new Monitor(), new k_AppTracker()), null);
            source.TryGetData(out _);
            await Assert.ThrowsAsync<TimeoutException>(() => first);
            var nextMonitor = new Monitor();
            var next = source.AddCommandAsync(new PerformanceCountersCommand(nextMonitor, new k_AppTracker()), null);

            source.DataProcessed(Answer(source.GetResultType(), "{\"definitions\":[{\"categoryName\":\"Processor\",\"counterName\":\"% Processor Time\",\"instanceName\":\"_Total\"}]}"));

            Assert.True(source.HasData);
            Assert.Null(nextMonitor.Counters);
            await Assert.ThrowsAsync<TimeoutException>(() => next);
        }

        [Fact] // a listing of the child items names the subdirectories without walking into them
        public void ChildItemsListingStopsAtTheFirstLevel()
        {
            var root = System.IO.Directory.CreateTempSubdirectory().FullName;
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(root, "a", "b"));
            System.IO.File.WriteAllText(System.IO.Path.Combine(root, "a", "b", "c.txt"), "c");
            try
            {
                var listing = SerializableFileInfo.GetFileInfo(root, e_DirectoryInfoDetails.ChildItems, null, 0, 100, System.Threading.CancellationToken.None);

                Assert.Null(listing.Error);
                Assert.Equal("a", Assert.Single(listing.Children).Name);
                Assert.Null(listing.Children.Single().Children);
            }
            finally
            {
                System.IO.Directory.Delete(root, true);
            }
        }
    }
}
