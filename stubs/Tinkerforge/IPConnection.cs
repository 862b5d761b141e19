// Stand-in for the Tinkerforge C# bindings (not served by NuGet): the connection to brickd, here the brickd stand-in
// (stubs/brickd) on TCP. One JSON object a line: requests {id, op, uid, name, args} are answered {id, values} or
// {id, error}; lines without id are callbacks {uid, name, values}, enumerations carrying name "enumerate".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tinkerforge
{
    public class TinkerforgeException : Exception
    {
        public TinkerforgeException(string message) : base(message) { }
    }

    public class TimeoutException : TinkerforgeException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class IPConnection
    {
        public const short ENUMERATION_TYPE_AVAILABLE = 0;
        public const short CONNECT_REASON_REQUEST = 0;

        private readonly object sync = new object();
        private readonly Dictionary<int, TaskCompletionSource<JObject>> pending = new Dictionary<int, TaskCompletionSource<JObject>>();
        private readonly BlockingCollection<Action> callbackQueue = new BlockingCollection<Action>();
        private readonly Dictionary<string, List<WeakReference<Device>>> devices = new Dictionary<string, List<WeakReference<Device>>>();
        private TcpClient client;
        private StreamWriter writer;
        private int nextId;

        public delegate void ConnectedEventHandler(IPConnection sender, short connectReason);

        public delegate void EnumerateEventHandler(IPConnection sender, string uid, string connectedUid, char position,
            short[] hardwareVersion, short[] firmwareVersion, int deviceIdentifier, short enumerationType);

        public event ConnectedEventHandler Connected;

        public event EnumerateEventHandler EnumerateCallback;

        public int Timeout { get; set; } = 2500;

        public void Connect(string host, int port)
        {
            client = new TcpClient();
            client.Connect(host, port);
            var stream = client.GetStream();
            writer = new StreamWriter(stream) { AutoFlush = true, NewLine = "\n" };
            var reader = new StreamReader(stream);
            new Thread(() => Receive(reader)) { IsBackground = true, Name = "Tinkerforge receive" }.Start();
            // Callbacks run on their own thread, as in the bindings, so a handler may call getters.
            new Thread(() => { foreach (var callback in callbackQueue.GetConsumingEnumerable()) callback(); }) { IsBackground = true, Name = "Tinkerforge callback" }.Start();
            ThreadPool.QueueUserWorkItem(_ => Connected?.Invoke(this, CONNECT_REASON_REQUEST));
        }

        public void Disconnect()
        {
            client?.Close();
            client = null;
        }

        public void Authenticate(string secret) => Request("authenticate", null, null, new object[] { secret });

        public void Enumerate() => Request("enumerate", null, null, new object[0]);

        internal void AddDevice(string uid, Device device)
        {
            lock (sync)
            {
                if (!devices.TryGetValue(uid, out var list))
                    devices[uid] = list = new List<WeakReference<Device>>();
                list.RemoveAll(d => !d.TryGetTarget(out _));
                list.Add(new WeakReference<Device>(device));
            }
        }

        internal JArray Request(string op, string uid, string name, object[] args)
        {
            var answer = new TaskCompletionSource<JObject>();
            int id;
            lock (sync)
            {
                if (writer == null || client == null)
                    throw new TinkerforgeException("Not connected.");
                id = ++nextId;
                pending[id] = answer;
                writer.WriteLine(new JObject { ["id"] = id, ["op"] = op, ["uid"] = uid, ["name"] = name, ["args"] = JArray.FromObject(args) }.ToString(Formatting.None));
            }

            if (!answer.Task.Wait(Timeout))
            {
                lock (sync)
                    pending.Remove(id);
                throw new TimeoutException($"Did not receive response for '{name ?? op}' in time.");
            }

            var response = answer.Task.Result;
            if (response["error"] != null)
                throw new TinkerforgeException((string)response["error"]);
            return response["values"] as JArray ?? new JArray();
        }

        private void Receive(StreamReader reader)
        {
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var message = JObject.Parse(line);
                    if (message["id"] != null)
                    {
                        TaskCompletionSource<JObject> answer;
                        lock (sync)
                        {
                            if (pending.TryGetValue((int)message["id"], out answer))
                                pending.Remove((int)message["id"]);
                        }
                        answer?.TrySetResult(message);
                        continue;
                    }

                    var values = (JArray)message["values"];
                    if ((string)message["name"] == "enumerate")
                    {
                        callbackQueue.Add(() => EnumerateCallback?.Invoke(this, (string)values[0], (string)values[1], (char)values[2],
                            values[3].ToObject<short[]>(), values[4].ToObject<short[]>(), (int)values[5], (short)values[6]));
                        continue;
                    }

                    List<Device> targets = new List<Device>();
                    lock (sync)
                    {
                        if (devices.TryGetValue((string)message["uid"], out var list))
                            foreach (var reference in list)
                                if (reference.TryGetTarget(out var device))
                                    targets.Add(device);
                    }

                    var name = (string)message["name"];
                    callbackQueue.Add(() => targets.ForEach(device => device.RaiseCallback(name, values)));
                }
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
