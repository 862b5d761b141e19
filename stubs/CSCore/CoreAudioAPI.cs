// Stand-in for CSCore.CoreAudioAPI (the CSCore package is not served by NuGet here), over a plain stand-in
// of the Windows audio host: the endpoints are the ones named in the environment variable CSCORE_AUDIO_DEVICES
// (';'-separated, each "render:<name>" or "capture:<name>"), none by default; the first of each flow is the
// default endpoint. Volume and mute are kept per endpoint for the life of the process.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CSCore.CoreAudioAPI
{
    [Flags]
    public enum DataFlow
    {
        Render = 0,
        Capture = 1,
        All = 2,
    }

    public enum Role
    {
        Console = 0,
        Multimedia = 1,
        Communications = 2,
    }

    [Flags]
    public enum DeviceState
    {
        Active = 0x1,
        Disabled = 0x2,
        NotPresent = 0x4,
        Unplugged = 0x8,
        All = 0xF,
    }

    /// <summary>One audio endpoint of the stand-in host.</summary>
    public class MMDevice : IDisposable
    {
        internal MMDevice(string deviceId, string friendlyName, DataFlow dataFlow, DeviceState state)
        {
            DeviceID = deviceId;
            FriendlyName = friendlyName;
            DataFlow = dataFlow;
            DeviceState = state;
        }

        public string DeviceID { get; }

        public string FriendlyName { get; }

        public DataFlow DataFlow { get; }

        public DeviceState DeviceState { get; }

        public void Dispose()
        {
        }
    }

    /// <summary>Volume and mute of one endpoint.</summary>
    public class AudioEndpointVolume
    {
        private static readonly Dictionary<string, AudioEndpointVolume> Volumes = new Dictionary<string, AudioEndpointVolume>();

        public static AudioEndpointVolume FromDevice(MMDevice device)
        {
            lock (Volumes)
            {
                if (!Volumes.TryGetValue(device.DeviceID, out var volume))
                    Volumes[device.DeviceID] = volume = new AudioEndpointVolume();
                return volume;
            }
        }

        public float MasterVolumeLevelScalar { get; set; } = 1f;

        public bool IsMuted { get; set; }
    }

    public class MMDeviceEnumerator : IDisposable
    {
        public event EventHandler<DefaultDeviceChangedEventArgs> DefaultDeviceChanged;
        public event EventHandler<DeviceNotificationEventArgs> DeviceAdded;
        public event EventHandler<DeviceNotificationEventArgs> DeviceRemoved;
        public event EventHandler<DeviceStateChangedEventArgs> DeviceStateChanged;

        private static IEnumerable<MMDevice> HostDevices()
        {
            var names = (Environment.GetEnvironmentVariable("CSCORE_AUDIO_DEVICES") ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in names)
            {
                var parts = entry.Split(new[] { ':' }, 2);
                var flow = parts.Length == 2 && parts[0].Trim().Equals("capture", StringComparison.OrdinalIgnoreCase) ? DataFlow.Capture : DataFlow.Render;
                var name = parts[parts.Length - 1].Trim();
                yield return new MMDevice("{0.0." + (int)flow + ".00000000}." + name, name, flow, DeviceState.Active);
            }
        }

        public IEnumerable<MMDevice> EnumAudioEndpoints(DataFlow dataFlow, DeviceState stateMask)
        {
            return HostDevices().Where(d => (dataFlow == DataFlow.All || d.DataFlow == dataFlow) && (d.DeviceState & stateMask) != 0).ToList();
        }

        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            var device = HostDevices().FirstOrDefault(d => d.DataFlow == dataFlow);
            if (device == null)
                throw new CoreAudioAPIException("Element not found.", unchecked((int)0x80070490));
            return device;
        }

        public void Dispose()
        {
            DefaultDeviceChanged = null;
            DeviceAdded = null;
            DeviceRemoved = null;
            DeviceStateChanged = null;
        }
    }

    public class CoreAudioAPIException : Exception
    {
        public CoreAudioAPIException(string message, int errorCode) : base(message) => HResult = errorCode;
    }

    public class DeviceNotificationEventArgs : EventArgs
    {
        public DeviceNotificationEventArgs(string deviceId) => DeviceId = deviceId;

        public string DeviceId { get; }

        public bool TryGetDevice(out MMDevice device)
        {
            device = new MMDeviceEnumerator().EnumAudioEndpoints(DataFlow.All, DeviceState.All).FirstOrDefault(d => d.DeviceID == DeviceId);
            return device != null;
        }
    }

    public class DeviceStateChangedEventArgs : DeviceNotificationEventArgs
    {
        public DeviceStateChangedEventArgs(string deviceId, DeviceState deviceState) : base(deviceId) => DeviceState = deviceState;

        public DeviceState DeviceState { get; }
    }

    public class DefaultDeviceChangedEventArgs : DeviceNotificationEventArgs
    {
        public DefaultDeviceChangedEventArgs(string deviceId, DataFlow dataFlow, Role role) : base(deviceId)
        {
            DataFlow = dataFlow;
            Role = role;
        }

        public DataFlow DataFlow { get; }

        public Role Role { get; }
    }
}
