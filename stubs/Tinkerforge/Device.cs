// Stand-in for the Tinkerforge C# bindings (not served by NuGet): the base of every bricklet. Values travel as JSON
// arrays between this stub and the brickd stand-in; a getter's array is read position by position.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Tinkerforge
{
    public abstract class Device
    {
        private readonly Dictionary<string, Action<JArray>> callbacks = new Dictionary<string, Action<JArray>>();
        private readonly string uid;
        private readonly IPConnection ipcon;

        protected Device(string uid, IPConnection ipcon)
        {
            this.uid = uid;
            this.ipcon = ipcon;
            ipcon.AddDevice(uid, this);
        }

        public void GetIdentity(out string uid, out string connectedUid, out char position, out byte[] hardwareVersion,
            out byte[] firmwareVersion, out int deviceIdentifier)
        {
            var v = Get("Identity");
            uid = V<string>(v, 0);
            connectedUid = V<string>(v, 1);
            position = V<char>(v, 2);
            hardwareVersion = V<byte[]>(v, 3);
            firmwareVersion = V<byte[]>(v, 4);
            deviceIdentifier = V<int>(v, 5);
        }

        protected void On(string name, Action<JArray> callback) => callbacks[name] = callback;

        internal void RaiseCallback(string name, JArray values)
        {
            if (callbacks.TryGetValue(name, out var callback))
                callback(values);
        }

        protected JArray Get(string name, params object[] args) => ipcon.Request("get", uid, name, args);

        protected void Set(string name, params object[] args) => ipcon.Request("set", uid, name, args);

        protected static T V<T>(JArray values, int index)
            => values != null && values.Count > index && values[index].Type != JTokenType.Null ? values[index].ToObject<T>() : default(T);
    }
}
