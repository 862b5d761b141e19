using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Remote.Client.Grpc.ApplicaionTracking;
using GarmeVan.Remote.Client.Grpc.ApplicationJobs;
using GarmeVan.Remote.Client.Grpc.LogMessages;
using GarmeVan.Remote.Client.Grpc.Registration;
using GarmeVan.SiteRemote;
using Xunit;

namespace GarmeVan.Tests.SiteRemote
{
    // Each 041 client against a loopback listener that answers as the 027 controllers do.
    public class SiteRemoteClientTests
    {
        [Fact]
        public async Task Register_SendsAllFeaturesAndMapsTheServersError()
        {
            using var api = new LocalApi((m, p) => (200, "{\"success\":false,\"errorCode\":11001,\"errorMessage\":\"server not found\"}"));
            var input = new RegistrationInput("server.local", "Kiosk 1", "admin", "secret", RegistrationInputType.Normal);

            var result = await new ClientRegistrationService(api).RegisterAsync(input, true);

            Assert.False(result.Success);
            Assert.Equal(11001, result.Error.Code);
            Assert.Equal("server not found", result.Error.Message);
            var sent = RegisterRequest.Parser.ParseJson(api.Body(0));
            Assert.Equal(2047, sent.LicensedFeatures);
            Assert.Equal("secret", sent.UserCredentials.Password);
            Assert.True(sent.ReplaceIfNameExists);
            Assert.StartsWith("POST ", api.Requests[0]);
        }

        [Fact]
        public async Task NotifyEvent_PutsTheEventNameToTheAppsRoute_AndARefusalThrows()
        {
            var status = 200;
            using var api = new LocalApi((m, p) => (status, "{}"));
            var tracker = new AppTrackerService(api);

            await tracker.NotifyEventAsync("Browser", ActivityEvent.IdleStarted);
            status = 400;
            await Assert.ThrowsAsync<WebException>(() => tracker.NotifyCrashedAsync("Browser", DateTime.UtcNow));

            Assert.StartsWith("PUT /Apps/NotifyEvent ", api.Requests[0]);
            var sent = NotifyEventRequest.Parser.ParseJson(api.Body(0));
            Assert.Equal("IdleStarted", sent.Event);
            Assert.Equal("Browser", sent.Application.Name);
            Assert.StartsWith("PUT /Apps/NotifyCrashed ", api.Requests[1]);
        }

        [Fact]
        public void Blackboard_ReadsJsonValuesBack_AndAMissingKeyIsNotFound()
        {
            using var api = new LocalApi((m, p) => p.StartsWith("/Blackboard/Keys/Filters/")
                ? (200, "[{\"key\":\"Local.A\",\"value\":{\"value\":5,\"expirationTime\":\"9999-12-31T23:59:59+00:00\"}},"
                      + "{\"key\":\"Local.B\",\"value\":{\"value\":[\"x\",1.5,true],\"expirationTime\":\"9999-12-31T23:59:59+00:00\"}}]")
                : (404, ""));
            var blackboard = new BlackboardService(api);

            var all = blackboard.GetAll("Local.*");

            Assert.Equal("GET /Blackboard/Keys/Filters/Local.* ", api.Requests[0]);
            Assert.Equal(5L, all[0].Value);
            Assert.Equal(new List<object> { "x", 1.5, true }, all[1].Value);
            Assert.False(blackboard.TryGet("Local.Missing", out _));
            Assert.StartsWith("GET /Blackboard/Keys/Local.Missing ", api.Requests[1]);
        }

        [Fact]
        public void Jobs_ArePolledForBothPrefixes_AndTheResultIsPosted()
        {
            using var api = new LocalApi((m, p) => p == "/Jobs/KIOSK_"
                ? (200, "{\"jobs\":[{\"id\":\"7\",\"method\":\"KIOSK_SCRIPT\",\"parameters\":{\"script\":\"a.js\"}}]}")
                : (200, "{\"jobs\":[]}"));
            var service = new JobService(api);

            var jobs = service.PollGarmeVanJob().ToList();
            var sent = service.SendJobResult("7", new Dictionary<string, string> { ["exit"] = "0" });

            Assert.Equal("GET /Jobs/DEFERRED_ ", api.Requests[1]);
            var job = Assert.Single(jobs);
            Assert.Equal("7", job.Id);
            Assert.Equal("a.js", job.Params["script"]);
            Assert.True(sent);
            Assert.StartsWith("POST /Jobs/SetResponse ", api.Requests[2]);
            var response = SetJobResponseRequest.Parser.ParseJson(api.Body(2)).Response;
            Assert.Equal("7", response.Id);
            Assert.Equal("0", response.Result["exit"]);
        }

        [Fact]
        public void Jobs_AnUnreachableServerGivesNoJobs_AndAnUnknownJobsErrorIsLogged()
        {
            using var api = new LocalApi((m, p) => (m == "GET" ? 500 : 404, ""));
            var service = new JobService(api);
            var logged = new List<LogEntry>();
            service.LogGenerated += logged.Add;

            Assert.Empty(service.PollGarmeVanJob());
            Assert.False(service.SendJobError("8", 5, "failed"));

            var entry = Assert.Single(logged);
            Assert.Equal(GarmeVan.Common.Contracts.Logger.LogLevel.Error, entry.Level);
            var error = SetJobResponseRequest.Parser.ParseJson(api.Body(1)).Response.Error;
            Assert.Equal(5, error.Code);
        }

        [Fact]
        public async Task MessageLog_PostsTheMessageWithItsLevelAndParameters()
        {
            using var api = new LocalApi((m, p) => (200, "{}"));
            var created = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

            await new MessageLogService(api).WriteAsync(created, 3, GarmeVan.SiteRemote.LogLevel.Error, "Runtime", "failed",
                new Dictionary<string, string> { ["app"] = "Browser" });

            Assert.StartsWith("POST ", api.Requests[0]);
            var message = AddClientLogMessageRequest.Parser.ParseJson(api.Body(0)).Message;
            Assert.Equal(GarmeVan.Remote.Client.Grpc.LogMessages.LogLevel.Error, message.Level);
            Assert.Equal(created, message.Created.ToDateTime());
            Assert.Equal(3, message.Type);
            Assert.Equal("Browser", message.Parameters["app"]);
        }

        [Fact]
        public async Task States_PollsUntilSynchronised()
        {
            var calls = 0;
            using var api = new LocalApi((m, p) => (200, ++calls < 2
                ? "{\"isConnected\":true,\"isConnectionFailed\":false,\"isSynchronizationFinished\":false}"
                : "{\"isConnected\":true,\"isConnectionFailed\":false,\"isSynchronizationFinished\":true}"));

            var state = await new StatesService(api).WhenConnectionToServerCompleted();

            Assert.True(state.IsSynchronizationFinished);
            Assert.Equal(2, api.Requests.Count);
            Assert.All(api.Requests, r => Assert.StartsWith("GET /States/ConnectionToServer ", r));
        }

        [Fact]
        public async Task States_AFailedConnectionEndsTheWait()
        {
            using var api = new LocalApi((m, p) => (200, "{\"isConnected\":false,\"isConnectionFailed\":true,\"isSynchronizationFinished\":false}"));

            var state = await new StatesService(api).WhenConnectionToServerCompleted();

            Assert.True(state.IsConnectionFailed);
            Assert.Single(api.Requests);
        }
    }
}
