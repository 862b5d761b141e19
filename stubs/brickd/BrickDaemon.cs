// Stand-in for brickd, the Tinkerforge daemon, with the bricklets attached to it (a device daemon): a table of
// bricklets (uid, connected uid, position, identifier, named values) on loopback TCP, in the JSON-line format of
// stubs/Tinkerforge. It answers enumerate, authenticate, getters (the value stored under the name, or under
// name/args) and setters (stored under the name), and sends each callback whose period a Set…CallbackPeriod or
// Set…CallbackConfiguration call set, at that period, when its value changed since it was last sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Brickd
{
    public class BrickDaemon : IDisposable
    {
        private static readonly string[] PeriodSuffixes = { "CallbackPeriod", "CallbackConfiguration" };
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, Dictionary<string, JArray>> bricklets = new Dictionary<string, Dictionary<string, JArray>>();
        private readonly List<string> order = new List<string>();
        private readonly List<StreamWriter> clients = new List<StreamWriter>();
        private readonly List<Timer> timers = new List<Timer>();

        public BrickDaemon()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "brickd accept" }.Start();
        }

        public int Port { get; }

        /// <summary>Secret that Authenticate must give; null accepts any.</summary>
        public string Secret { get; set; }

        public void Add(string uid, string connectedUid, char position, int deviceIdentifier)
        {
            lock (bricklets)
            {
                bricklets[uid] = new Dictionary<string, JArray>();
                order.Add(uid);
                bricklets[uid]["Identity"] = JArray.FromObject(new object[] { uid, connectedUid, position, new[] { 1, 0, 0 }, new[] { 2, 0, 0 }, deviceIdentifier });
            }
        }

        public void SetValue(string uid, string name, params object[] values)
        {
            lock (bricklets)
                bricklets[uid][name] = JArray.FromObject(values);
        }

        public JArray GetValue(string uid, string name)
        {
            lock (bricklets)
                return bricklets[uid].TryGetValue(name, out var values) ? values : null;
        }

        /// <summary>Sends a callback now, as a bricklet does on an event (button, state change).</summary>
        public void Raise(string uid, string name, params object[] values)
            => Send(null, new JObject { ["uid"] = uid, ["name"] = name, ["values"] = JArray.FromObject(values) });

        public void Dispose()
        {
            listener.Stop();
            lock (timers)
                timers.ForEach(t => t.Dispose());
            lock (clients)
                clients.ForEach(c => c.BaseStream.Dispose());
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var stream = listener.AcceptTcpClient().GetStream();
                    var writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
                    lock (clients)
                        clients.Add(writer);
                    new Thread(() => Serve(new StreamReader(stream), writer)) { IsBackground = true, Name = "brickd client" }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void Serve(StreamReader reader, StreamWriter writer)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var request = JObject.Parse(line);
                    var response = new JObject { ["id"] = request["id"] };
                    try
                    {
                        response["values"] = Handle(request, writer);
                    }
                    catch (Exception e) when (e is InvalidOperationException || e is KeyNotFoundException)
                    {
                        response["error"] = e.Message;
                    }
                    Send(writer, response);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            lock (clients)
                clients.Remove(writer);
        }

        private JArray Handle(JObject request, StreamWriter writer)
        {
            var uid = (string)request["uid"];
            var name = (string)request["name"];
            var args = (JArray)request["args"];
            switch ((string)request["op"])
            {
                case "authenticate":
                    if (Secret != null && (string)args[0] != Secret)
                        throw new InvalidOperationException("Authentication failed.");
                    return new JArray();

                case "enumerate":
                    lock (bricklets)
                        foreach (var identity in order.Select(u => bricklets[u]["Identity"]))
                            Send(writer, new JObject { ["name"] = "enumerate", ["values"] = new JArray(identity[0], identity[1], identity[2], identity[3], identity[4], identity[5], 0) });
                    return new JArray();

                case "get":
                    var key = args.Count == 0 ? name : name + "/" + string.Join("/", args.Select(a => a.ToString()));
                    lock (bricklets)
                        return bricklets[uid].TryGetValue(key, out var values) ? values : new JArray();

                default:
                    lock (bricklets)
                        bricklets[uid][name] = args;
                    var suffix = PeriodSuffixes.FirstOrDefault(name.EndsWith);
                    if (suffix != null && args.Count > 0 && args[0].Type == JTokenType.Integer)
                        StartCallback(writer, uid, name.Substring(0, name.Length - suffix.Length), (int)args[0]);
                    return new JArray();
            }
        }

        private void StartCallback(StreamWriter writer, string uid, string callback, int period)
        {
            if (period <= 0)
                return;
            string lastSent = null;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                JArray values;
                lock (bricklets)
                {
                    var table = bricklets[uid];
                    // A later period (0 stops) replaces this timer.
                    if (!table.TryGetValue(callback + PeriodSuffixes[0], out var setting) && !table.TryGetValue(callback + PeriodSuffixes[1], out setting) || (int)setting[0] != period)
                    {
                        timer.Dispose();
                        return;
                    }
                    if (!table.TryGetValue(callback, out values) || values.ToString(Formatting.None) == lastSent)
                        return;
                    lastSent = values.ToString(Formatting.None);
                }
                Send(writer, new JObject { ["uid"] = uid, ["name"] = callback, ["values"] = values });
            }, null, period, period);
            lock (timers)
                timers.Add(timer);
        }

        private void Send(StreamWriter writer, JObject message)
        {
            var line = message.ToString(Formatting.None);
            lock (clients)
            {
                foreach (var client in writer != null ? new List<StreamWriter> { writer } : clients)
                {
                    try
                    {
                        client.WriteLine(line);
                    }
                    catch (IOException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }
    }
}
