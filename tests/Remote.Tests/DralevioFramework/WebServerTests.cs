using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dralevio.Framework.Net;
using Dralevio.Framework.Serialization;
using Dralevio.Framework.WebServers;
using NLog.Targets;
using Xunit;

namespace Remote.Tests.DralevioFramework
{
    // WebServer + Router, and RestApiUtils, on loopback.
    public class WebServerTests : IController, IDisposable
    {
        public class Part
        {
            public string Item { get; set; }
            public string Part2 { get; set; }
            public int Size { get; set; }
        }

        private readonly string root;
        private readonly WebServer server;
        private readonly ITextSerializer json = NewtonsoftJsonTextSerializer.CreateCamelCase();
        private readonly SemaphoreSlim slowEntered = new SemaphoreSlim(0);
        private readonly TaskCompletionSource slowGate = new TaskCompletionSource();

        public WebServerTests()
        {
            root = $"http://127.0.0.1:{StandInServer.FreePort()}/api/";
            server = new WebServer(root);
            server.AddController(this);
            server.Start(4, 1000);
        }

        public void RegisterRoutes(IRouter router)
        {
            router.AddHandler("POST", "items/{item}/parts/{part}", async (context, item, part) =>
            {
                var body = json.Deserialize<Part>(context.Request.InputStream);
                await context.RespondJsonAsync(HttpStatusCode.OK, null, json.Serialize(new Part { Item = item, Part2 = part, Size = body.Size * 2 }));
            });
            router.AddHandler("GET", "/fail", context => throw new InvalidOperationException("handler broke"));
            router.AddHandler("GET", "/answered-then-fail", async context =>
            {
                await context.RespondJsonAsync(HttpStatusCode.OK, null, "{}");
                throw new InvalidOperationException("handler broke after answering");
            });
            router.AddHandler("GET", "/slow", async context =>
            {
                slowEntered.Release();
                await slowGate.Task;
                await context.RespondAsync(HttpStatusCode.OK);
            });
        }

        [Fact]
        public void RestCallReachesTheHandlerWithRouteArguments()
        {
            var result = RestApiUtils.Call<Part, Part>(root + "items/a%20b/parts/7", "POST", new Part { Size = 21 }, json, null, null, null);

            Assert.Equal(("a b", "7", 42), (result.Item, result.Part2, result.Size));
        }

        [Fact]
        public async Task UnknownPathWrongMethodAndFaultingHandlerGetTheirStatuses()
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.ConnectionClose = true; // the managed HttpListener (Linux) sometimes answers a reused connection with an empty 200
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync(root + "items/1")).StatusCode);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, (await http.GetAsync(root + "items/1/parts/2")).StatusCode);
            var failed = await http.GetAsync(root + "fail");
            Assert.Equal(HttpStatusCode.InternalServerError, failed.StatusCode);
            Assert.Equal("handler broke", await failed.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task RequestOverTheConcurrencyLimitIsRefusedNotLeftOpen()
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            http.DefaultRequestHeaders.ConnectionClose = true;
            for (var i = 0; i < 4; i++) // the server takes 4 at once and waits 1 s for a free slot
                _ = http.GetAsync(root + "slow");
            for (var i = 0; i < 4; i++)
                await slowEntered.WaitAsync();
            Assert.Equal(HttpStatusCode.ServiceUnavailable, (await http.GetAsync(root + "slow")).StatusCode);
        }

        [Fact]
        public async Task FaultLeftAfterTheHandlerAnsweredIsLogged()
        {
            var memory = new MemoryTarget("mem") { Layout = "${logger}|${level}|${exception:format=type}" };
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(memory, NLog.LogLevel.Warn);
            using var http = new HttpClient();
            http.DefaultRequestHeaders.ConnectionClose = true;
            Assert.Equal(HttpStatusCode.OK, (await http.GetAsync(root + "answered-then-fail")).StatusCode);
            await server.StopAsync();
            Assert.Contains("WebServer|Warn|System.ObjectDisposedException", memory.Logs);
        }

        [Fact]
        public async Task RestCallAnsweredWithCreatedReleasesItsConnection()
        {
            Assert.True(await ConnectionClosedAfterCreated(url => Task.Run(() => RestApiUtils.Call(url, "GET"))), "the connection is still held");
        }

        [Fact]
        public async Task AsyncRestCallAnsweredWithCreatedReleasesItsConnection()
        {
            Assert.True(await ConnectionClosedAfterCreated(url => RestApiUtils.CallAsync<string, string>(url, "GET", null, json, null, null)), "the connection is still held");
        }

        // A raw HTTP server answering 201 Created: true when the client lets go of the connection after the call fails.
        private static async Task<bool> ConnectionClosedAfterCreated(Func<string, Task> call)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var calling = call($"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/");
                using var client = await listener.AcceptTcpClientAsync();
                var stream = client.GetStream();
                var request = new StreamReader(stream, Encoding.ASCII);
                while (!string.IsNullOrEmpty(await request.ReadLineAsync())) { }
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 201 Created\r\nContent-Type: application/json\r\nContent-Length: 2\r\n\r\n{}"));
                Assert.Contains("status code [Created]", (await Assert.ThrowsAsync<Exception>(() => calling)).Message);
                var read = stream.ReadAsync(new byte[1]).AsTask();
                return await Task.WhenAny(read, Task.Delay(5000)) == read && read.Result == 0;
            }
            finally
            {
                listener.Stop();
            }
        }

        public void Dispose()
        {
            slowGate.TrySetResult();
            server.StopAsync().GetAwaiter().GetResult();
        }
    }
}
