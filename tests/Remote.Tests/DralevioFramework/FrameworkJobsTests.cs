using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Framework.Net;
using Dralevio.Framework.Serialization;
using Dralevio.Framework.Storage;
using NLog.Targets;
using Xunit;

namespace Remote.Tests.DralevioFramework
{
    public class FrameworkJobsTests
    {
        public enum Color { DarkRed, Blue }

        public class Item
        {
            public string Name { get; set; }
            public int Count { get; set; }
            public Color Color { get; set; }
            public string Date { get; set; }
        }

        [Fact]
        public void LoggerFactoryWritesMessageExceptionAndPropertiesThroughNLog()
        {
            var memory = new MemoryTarget("mem") { Layout = "${logger}|${level}|${message}|${exception:format=message}|${event-properties:app}" };
            NLog.Config.SimpleConfigurator.ConfigureForTargetLogging(memory, NLog.LogLevel.Trace);

            var log = new LoggerFactory(new Dictionary<string, object> { ["app"] = "kiosk" }).Create("tests");
            log.Warn(new InvalidOperationException("boom"), "{0} of {1}", 3, 4);

            Assert.Equal("tests|Warn|3 of 4|boom|kiosk", memory.Logs.Single(l => l.StartsWith("tests|")));
        }

        [Fact]
        public void ConsoleLoggingSplitsLevelsBetweenTwoTargets()
        {
            NLog.LogManager.Configuration = new NLog.Config.LoggingConfiguration();
            NLogHelper.ConfigureConsoleLogging(NLog.LogLevel.Debug);

            var config = NLog.LogManager.Configuration;
            var console = config.LoggingRules.Single(r => r.Targets.Contains(config.FindTargetByName("console")));
            var error = config.LoggingRules.Single(r => r.Targets.Contains(config.FindTargetByName("consoleError")));
            Assert.True(console.IsLoggingEnabledForLevel(NLog.LogLevel.Info));
            Assert.False(console.IsLoggingEnabledForLevel(NLog.LogLevel.Trace));
            Assert.False(console.IsLoggingEnabledForLevel(NLog.LogLevel.Warn));
            Assert.True(error.IsLoggingEnabledForLevel(NLog.LogLevel.Error));
            Assert.False(error.IsLoggingEnabledForLevel(NLog.LogLevel.Info));
        }

        [Fact]
        public void JsonSerializerWritesCamelCaseEnumsSkipsDefaultsAndKeepsDates()
        {
            var compact = NewtonsoftJsonTextSerializer.CreateCamelCase();
            var item = new Item { Name = "a", Color = Color.DarkRed, Date = "2020-01-02T03:04:05Z" };

            Assert.Equal("{\"name\":\"a\",\"date\":\"2020-01-02T03:04:05Z\"}", compact.Serialize(item));
            Assert.Equal("{\"name\":\"a\",\"count\":0,\"color\":\"darkRed\"}",
                NewtonsoftJsonTextSerializer.CreateCamelCase(ignoreDefaultValues: false).Serialize(new Item { Name = "a" }));
            var back = compact.Deserialize<Item>("{\"name\":\"b\",\"color\":\"blue\",\"date\":\"2020-01-02T03:04:05Z\"}");
            Assert.Equal(("b", Color.Blue, "2020-01-02T03:04:05Z"), (back.Name, back.Color, back.Date));
            Assert.Same(compact, NewtonsoftJsonTextSerializer.CreateCamelCase());
        }

        [Fact]
        public async Task MachineCredentialsSurviveHttpListenerBasicAuthentication()
        {
            var guid = Guid.NewGuid();
            var token = new byte[] { 1, 2, 3, 250 };
            var port = StandInServer.FreePort();
            using var listener = new HttpListener { AuthenticationSchemes = AuthenticationSchemes.Basic };
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var serverSide = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var identity = (HttpListenerBasicIdentity)context.User.Identity;
                var result = (CredentialsHelper.IsMachineCredentials(identity), CredentialsHelper.IsUserCredentials(identity),
                    CredentialsHelper.CreateMachineCredentials(identity, new IPEndPoint(IPAddress.Loopback, 1)));
                context.Response.Close();
                return result;
            });

            using var http = new HttpClient(new HttpClientHandler { Credentials = CredentialsHelper.CreateMachineNetworkCredentials(guid, token) });
            await http.GetAsync($"http://127.0.0.1:{port}/codeservices");

            var (isMachine, isUser, credentials) = await serverSide;
            Assert.True(isMachine);
            Assert.False(isUser);
            Assert.Equal(guid, credentials.Guid);
            Assert.Equal(token, credentials.RegistrationToken);
        }

        [Fact]
        public void UserCredentialFormsComeBackFromTheirIdentities()
        {
            HttpListenerBasicIdentity Identity(ICredentials c)
            {
                var n = c.GetCredential(new Uri("http://x"), "Basic");
                var raw = n.UserName + ":" + n.Password;
                var at = raw.IndexOf(':'); // as HttpListener splits the Basic header
                return new HttpListenerBasicIdentity(raw.Substring(0, at), raw.Substring(at + 1));
            }

            var byPassword = CredentialsHelper.CreateUserCredentials(Identity(CredentialsHelper.CreateNetworkCredentials("ann", "pa:ss")));
            var byHash = CredentialsHelper.CreateUserCredentials(Identity(CredentialsHelper.CreateNetworkCredentials("ann", new byte[] { 9, 8 })));
            var byToken = CredentialsHelper.CreateUserCredentials(Identity(CredentialsHelper.CreateNetworkCredentials("tok")));
            var service = CredentialsHelper.CreateServiceCredentials(Identity(CredentialsHelper.CreateServiceNetworkCredentials("svc", "pw")));

            Assert.Equal(("ann", "pa:ss"), (byPassword.Name, byPassword.Password));
            Assert.Equal(new byte[] { 9, 8 }, byHash.PasswordHash);
            Assert.Equal("tok", byToken.Token);
            Assert.Equal(("svc", "pw"), (service.Name, service.Password));
            Assert.Throws<ArgumentException>(() => CredentialsHelper.CreateMachineCredentials(new HttpListenerBasicIdentity("password:ann", "x"), null));
        }

        [Fact]
        public void NextUnusedPortSkipsListenersAndFailsWhenTheRangeIsFull()
        {
            var port = StandInServer.FreePort();
            var busy = new TcpListener(IPAddress.Loopback, port);
            busy.Start();
            try
            {
                Assert.NotEqual(port, PortHelper.GetNextUnusedTcpPort(port, 50));
                Assert.ThrowsAny<Exception>(() => PortHelper.GetNextUnusedTcpPort(port, 1));
                Assert.Throws<ArgumentException>(() => PortHelper.GetNextUnusedTcpPort(port, 0));
            }
            finally
            {
                busy.Stop();
            }
        }

        [Fact]
        public void MultiFileQueueKeepsOrderAcrossBlocksAndRestarts()
        {
            var dir = Path.Combine(Path.GetTempPath(), "mfq-" + Guid.NewGuid());
            var serializer = NewtonsoftJsonTextSerializer.CreateCamelCase();
            var queue = new MultiFileBlockQueueStorage<Item>(2, 100, dir, serializer);
            for (var i = 1; i <= 5; i++)
                queue.Einqueue(new Item { Name = "n" + i });
            Assert.True(File.Exists(Path.Combine(dir, "items.blockmap")));

            var reopened = new MultiFileBlockQueueStorage<Item>(2, 100, dir, serializer);
            Assert.Equal(5, reopened.Count);
            var firstThree = reopened.Peek(3, out var version).Select(i => i.Name).ToArray();
            Assert.Equal(new[] { "n1", "n2", "n3" }, firstThree);
            Assert.Equal(3, reopened.Remove(version));
            Assert.Equal(new[] { "n4", "n5" }, reopened.Peek(10, out _).Select(i => i.Name));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UnitStorageDictionaryAndMemoryQueuePersistAndExpire()
        {
            var file = Path.Combine(Path.GetTempPath(), "unit-" + Guid.NewGuid(), "dict.json");
            var storage = new FileUnitStorage<IDictionary<string, int>>(file, NewtonsoftJsonTextSerializer.CreateCamelCase());
            new PersistentDictionary<string, int>(storage) { ["a"] = 1, ["b"] = 2 };
            Assert.Equal(2, new PersistentDictionary<string, int>(storage)["b"]);
            storage.Save(null);
            Assert.False(File.Exists(file));

            var queue = new MemoryQueueStorage<int>(2);
            queue.Einqueue(1); queue.Einqueue(2); queue.Einqueue(3);
            Assert.Equal(new[] { 2, 3 }, queue.Peek(5, out var v));
            Assert.Equal(2, queue.Remove(v));

            var expirable = new ExpirableDataStorage<string, string>(TimeSpan.FromMilliseconds(50));
            expirable.Set("k", "v");
            Assert.True(expirable.TryGetValue("k", out _));
            System.Threading.Thread.Sleep(120);
            Assert.False(expirable.TryGetValue("k", out _));
        }
    }
}
