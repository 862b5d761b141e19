// Stand-in for the nsqd and nsqlookupd servers (not on these machines): one in-memory nsqd on a loopback TCP
// port speaking NSQ's protocol (PUB, SUB, RDY, FIN, CLS, NOP), and an nsqlookupd HTTP /lookup that names it.
// A topic keeps its messages until a channel exists; each channel gets every message once, shared among its
// subscribers within their RDY count; messages not FINished when a subscriber leaves are queued again.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Nsqd
{
    public sealed class NsqdStandIn : IDisposable
    {
        private readonly TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
        private readonly HttpListener http = new HttpListener();
        private readonly ConcurrentDictionary<string, Topic> topics = new ConcurrentDictionary<string, Topic>();
        private long nextId;

        public NsqdStandIn(int lookupHttpPort)
        {
            LookupPort = lookupHttpPort;
            tcp.Start();
            http.Prefixes.Add($"http://127.0.0.1:{lookupHttpPort}/");
            http.Start();
            _ = Task.Run(AcceptLoopAsync);
            _ = Task.Run(LookupLoopAsync);
        }

        /// <summary>Port of the nsqlookupd HTTP stand-in.</summary>
        public int LookupPort { get; }

        /// <summary>Address of the nsqd TCP port, "127.0.0.1:port".</summary>
        public string NsqdAddress => "127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port;

        private Topic GetTopic(string name) => topics.GetOrAdd(name, _ => new Topic());

        private async Task LookupLoopAsync()
        {
            while (http.IsListening)
            {
                HttpListenerContext context;
                try { context = await http.GetContextAsync(); } catch (Exception) { return; }
                var body = Encoding.UTF8.GetBytes("{\"channels\":[],\"producers\":[{\"broadcast_address\":\"127.0.0.1\",\"tcp_port\":"
                    + ((IPEndPoint)tcp.LocalEndpoint).Port + ",\"http_port\":0}]}");
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        }

        private async Task AcceptLoopAsync()
        {
            while (true)
            {
                TcpClient client;
                try { client = await tcp.AcceptTcpClientAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            var stream = client.GetStream();
            var reader = new BinaryReader(stream);
            var writeLock = new SemaphoreSlim(1, 1);
            var inFlight = new ConcurrentDictionary<string, byte[]>();
            var ready = new SemaphoreSlim(0);
            ChannelQueue subscribed = null;
            using var closed = new CancellationTokenSource();

            async Task SendAsync(int type, byte[] data)
            {
                var frame = new byte[8 + data.Length];
                WriteInt32(frame, 0, 4 + data.Length);
                WriteInt32(frame, 4, type);
                data.CopyTo(frame, 8);
                await writeLock.WaitAsync();
                try { await stream.WriteAsync(frame); } finally { writeLock.Release(); }
            }

            async Task PumpAsync()
            {
                while (true)
                {
                    await ready.WaitAsync(closed.Token);
                    var body = await subscribed.Queue.Reader.ReadAsync(closed.Token);
                    var id = Interlocked.Increment(ref nextId).ToString("x16");
                    inFlight[id] = body;
                    var data = new byte[26 + body.Length];
                    System.Buffers.Binary.BinaryPrimitives.WriteInt64BigEndian(data, DateTime.UtcNow.Ticks * 100);
                    data[9] = 1;
                    Encoding.ASCII.GetBytes(id).CopyTo(data, 10);
                    body.CopyTo(data, 26);
                    await SendAsync(2, data);
                }
            }

            try
            {
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "  V2") return;
                string line;
                while ((line = ReadLine(reader)) != null)
                {
                    var parts = line.Split(' ');
                    switch (parts[0])
                    {
                        case "PUB":
                            var body = reader.ReadBytes(ReadInt32(reader.ReadBytes(4), 0));
                            GetTopic(parts[1]).Publish(body);
                            await SendAsync(0, Encoding.ASCII.GetBytes("OK"));
                            break;
                        case "SUB":
                            subscribed = GetTopic(parts[1]).GetChannel(parts[2]);
                            await SendAsync(0, Encoding.ASCII.GetBytes("OK"));
                            _ = Task.Run(PumpAsync);
                            break;
                        case "RDY":
                            ready.Release(int.Parse(parts[1]));
                            break;
                        case "FIN":
                            if (inFlight.TryRemove(parts[1], out _)) ready.Release();
                            else await SendAsync(1, Encoding.ASCII.GetBytes("E_FIN_FAILED " + parts[1]));
                            break;
                        case "CLS":
                            closed.Cancel();
                            await SendAsync(0, Encoding.ASCII.GetBytes("CLOSE_WAIT"));
                            break;
                        case "NOP":
                            break;
                        default:
                            await SendAsync(1, Encoding.ASCII.GetBytes("E_INVALID " + parts[0]));
                            return;
                    }
                }
            }
            catch (Exception)
            {
                // the client went away
            }
            finally
            {
                closed.Cancel();
                foreach (var body in inFlight.Values) subscribed?.Queue.Writer.TryWrite(body);
                client.Dispose();
            }
        }

        private static string ReadLine(BinaryReader reader)
        {
            var line = new List<byte>();
            int b;
            while ((b = reader.BaseStream.ReadByte()) != '\n')
            {
                if (b < 0) return null;
                line.Add((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        private static int ReadInt32(byte[] b, int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];

        private static void WriteInt32(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24); b[at + 1] = (byte)(value >> 16); b[at + 2] = (byte)(value >> 8); b[at + 3] = (byte)value;
        }

        public void Dispose()
        {
            tcp.Stop();
            http.Close();
        }

        private sealed class ChannelQueue
        {
            public readonly Channel<byte[]> Queue = Channel.CreateUnbounded<byte[]>();
        }

        private sealed class Topic
        {
            private readonly Dictionary<string, ChannelQueue> channels = new Dictionary<string, ChannelQueue>();
            private readonly List<byte[]> backlog = new List<byte[]>();

            public void Publish(byte[] body)
            {
                lock (channels)
                {
                    if (channels.Count == 0) backlog.Add(body);
                    foreach (var channel in channels.Values) channel.Queue.Writer.TryWrite(body);
                }
            }

            public ChannelQueue GetChannel(string name)
            {
                lock (channels)
                {
                    if (!channels.TryGetValue(name, out var channel))
                    {
                        channels[name] = channel = new ChannelQueue();
                        backlog.ForEach(body => channel.Queue.Writer.TryWrite(body));
                        backlog.Clear();
                    }
                    return channel;
                }
            }
        }
    }
}
