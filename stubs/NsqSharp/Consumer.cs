// Stand-in for NsqSharp's Consumer (package not served): finds the nsqd nodes of a topic through
// nsqlookupd's HTTP /lookup, subscribes to topic/channel over NSQ's TCP protocol and hands each message
// to the handler, then FINishes it (a failing message is handed to LogFailedMessage and finished).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NsqSharp.Core;

namespace NsqSharp
{
    public class Consumer
    {
        private readonly string topic;
        private readonly string channel;
        private readonly Core.ILogger logger;
        private readonly List<Task> readers = new List<Task>();
        private readonly List<Conn> conns = new List<Conn>();
        private IHandler handler;
        private int maxInFlight = 1;

        public Consumer(string topic, string channel, Core.ILogger logger)
        {
            this.topic = topic;
            this.channel = channel;
            this.logger = logger;
        }

        public void AddHandler(IHandler handler, int threads = 1)
        {
            this.handler = handler;
            maxInFlight = Math.Max(1, threads);
        }

        public void ConnectToNsqLookupd(params string[] addresses)
        {
            using (var http = new HttpClient())
            {
                foreach (var address in addresses)
                {
                    var url = (address.Contains("://") ? address : "http://" + address).TrimEnd('/') + "/lookup?topic=" + Uri.EscapeDataString(topic);
                    var json = http.GetStringAsync(url).GetAwaiter().GetResult();
                    foreach (Match producer in Regex.Matches(json, "\"broadcast_address\"\\s*:\\s*\"([^\"]+)\"[^}]*?\"tcp_port\"\\s*:\\s*(\\d+)"))
                        ConnectToNsqd(producer.Groups[1].Value + ":" + producer.Groups[2].Value);
                }
            }
        }

        private void ConnectToNsqd(string address)
        {
            var conn = Conn.ConnectAsync(address).GetAwaiter().GetResult();
            conn.RequestAsync("SUB " + topic + " " + channel).GetAwaiter().GetResult();
            conn.CommandAsync("RDY " + maxInFlight).GetAwaiter().GetResult();
            logger?.Output(LogLevel.Info, "subscribed to " + topic + "/" + channel + " at " + address);
            lock (conns)
            {
                conns.Add(conn);
                readers.Add(Task.Run(() => ReadLoopAsync(conn)));
            }
        }

        private async Task ReadLoopAsync(Conn conn)
        {
            try
            {
                await ReadFramesAsync(conn).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger?.Output(LogLevel.Warning, "connection closed: " + ex.Message);
            }
            conn.Dispose();
        }

        private async Task ReadFramesAsync(Conn conn)
        {
            Tuple<int, byte[]> frame;
            while ((frame = await conn.ReadFrameAsync().ConfigureAwait(false)) != null)
            {
                var data = frame.Item2;
                if (frame.Item1 == Conn.FrameResponse && Encoding.UTF8.GetString(data) == "CLOSE_WAIT") break;
                if (frame.Item1 == Conn.FrameError) logger?.Output(LogLevel.Error, Encoding.UTF8.GetString(data));
                if (frame.Item1 != Conn.FrameMessage) continue;

                // message: 8-byte timestamp, 2-byte attempts, 16-byte id, body
                var id = Encoding.ASCII.GetString(data, 10, 16);
                var message = new Message { Body = data.Skip(26).ToArray() };
                try
                {
                    handler.HandleMessage(message);
                }
                catch (Exception ex)
                {
                    logger?.Output(LogLevel.Error, "handler failed for message " + id + ": " + ex.Message);
                    handler.LogFailedMessage(message);
                }
                await conn.CommandAsync("FIN " + id).ConfigureAwait(false);
            }
        }

        public async Task StopAsync()
        {
            Task[] pending;
            lock (conns)
            {
                foreach (var conn in conns)
                    conn.CommandAsync("CLS").ContinueWith(t => conn.Dispose(), TaskContinuationOptions.OnlyOnFaulted);
                pending = readers.ToArray();
            }
            await Task.WhenAll(pending).ConfigureAwait(false);
            logger?.Output(LogLevel.Info, "consumer stopped");
        }

        private sealed class Message : IMessage
        {
            public byte[] Body { get; set; }
        }
    }
}
