using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Dralevio.Framework.Diagnostic;
using Dralevio.Net.Messaging.Nsq;
using Nsqd;
using NLog.Targets;
using Remote.Tests.DralevioFramework;
using Xunit;

namespace Remote.Tests.Nsq
{
    // NsqSender, NsqReceiver and LoggerAdapter through the NsqSharp stub and the nsqd stand-in.
    public class NsqTests
    {
        private static (ILogger logger, MemoryTarget memory) Logger()
        {
            var memory = new MemoryTarget { Layout = "${level}|${message}" };
            var config = new NLog.Config.LoggingConfiguration();
            config.AddRuleForAllLevels(memory);
            var factory = new NLog.LogFactory { Configuration = config };
            return (new NLogLogger(factory.GetLogger("nsq"), null), memory);
        }

        [Fact]
        public async Task PublishedMessagesReachTheChannelsConsumersOnceEach()
        {
            using var nsqd = new NsqdStandIn(StandInServer.FreePort());
            var (logger, memory) = Logger();
            var received = new ConcurrentBag<string>();
            var receiver = new NsqReceiver(logger, "127.0.0.1:" + nsqd.LookupPort, "events", "client", 2);
            receiver.ReceivedAsync += bytes => { received.Add(Encoding.UTF8.GetString(bytes.Array, bytes.Offset, bytes.Count)); return Task.CompletedTask; };
            var sender = new NsqSender(logger, nsqd.NsqdAddress, "events");

            await sender.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("a")));
            await receiver.StartReceivingAsync();
            await sender.SendAsync(Enumerable.Range(1, 6).Select(i => new ArraySegment<byte>(Encoding.UTF8.GetBytes("m" + i))));
            sender.Send(Encoding.UTF8.GetBytes("sync"));
            await BusTests.WaitUntilAsync(() => received.Count >= 8);
            await receiver.StopReceivingAsync();
            sender.Close();

            Assert.Equal(new[] { "a", "m1", "m2", "m3", "m4", "m5", "m6", "sync" }, received.OrderBy(x => x, StringComparer.Ordinal));
            await Assert.ThrowsAsync<ObjectDisposedException>(() => sender.SendAsync(new ArraySegment<byte>(new byte[] { 1 })));
            Assert.Contains(memory.Logs, l => l.StartsWith("Info|connected to nsqd"));
            Assert.Equal(2, memory.Logs.Count(l => l.StartsWith("Info|subscribed to events/client")));
        }

        [Fact]
        public async Task FailedPublishIsLoggedAsAnErrorAndThrown()
        {
            var (logger, memory) = Logger();
            var sender = new NsqSender(logger, "127.0.0.1:" + StandInServer.FreePort(), "events");

            await Assert.ThrowsAnyAsync<Exception>(() => sender.SendAsync(new ArraySegment<byte>(new byte[] { 1 })));

            Assert.Contains(memory.Logs, l => l.StartsWith("Error|publish to events failed"));
        }
    }
}
