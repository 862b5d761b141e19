// Stand-in for NsqSharp's Producer (package not served): publishes to one nsqd over NSQ's TCP protocol.
using System;
using System.Threading;
using System.Threading.Tasks;
using NsqSharp.Core;

namespace NsqSharp
{
    public class Producer
    {
        private readonly string nsqdAddress;
        private readonly Core.ILogger logger;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private Conn conn;
        private bool stopped;

        public Producer(string nsqdAddress, Core.ILogger logger)
        {
            this.nsqdAddress = nsqdAddress ?? throw new ArgumentNullException(nameof(nsqdAddress));
            this.logger = logger;
        }

        public async Task PublishAsync(string topic, byte[] body)
        {
            await gate.WaitAsync().ConfigureAwait(false);
            try
            {
                if (stopped) throw new InvalidOperationException("producer stopped");
                if (conn == null)
                {
                    conn = await Conn.ConnectAsync(nsqdAddress).ConfigureAwait(false);
                    logger?.Output(LogLevel.Info, "connected to nsqd " + nsqdAddress);
                }
                await conn.RequestAsync("PUB " + topic, body).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger?.Output(LogLevel.Error, "publish to " + topic + " failed: " + ex.Message);
                conn?.Dispose();
                conn = null;
                throw;
            }
            finally
            {
                gate.Release();
            }
        }

        public void Publish(string topic, byte[] body) => PublishAsync(topic, body).GetAwaiter().GetResult();

        public void Stop()
        {
            gate.Wait();
            stopped = true;
            conn?.Dispose();
            conn = null;
            gate.Release();
            logger?.Output(LogLevel.Info, "producer stopped");
        }
    }
}
