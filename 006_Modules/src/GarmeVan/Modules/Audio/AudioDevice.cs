using System;
using CSCore.CoreAudioAPI;
using JsonRPC;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Audio.PolicyConfig;
using GarmeVan.Modules.Contracts.Audio;
using GarmeVan.Modules.Contracts.Logger;

namespace GarmeVan.Modules.Audio
{
    /// <summary>
    /// One Core Audio endpoint as <see cref="Audio"/> hands it out: name, flow, state, volume and mute, default flag.
    /// Enable/Disable/SetAsDefault go through the OS policy config (<see cref="IPolicyConfigWin7"/>).
    /// </summary>
    public class AudioDevice : RPCLifeTimeAwareInstance, IAudioDevice, IDisposable
    {
        // CLSID of the OS audio policy config object that implements IPolicyConfigWin7.
        private static readonly Guid PolicyConfigClassId = new Guid("870af99c-171d-4f9e-af0d-e63df40c2bc9");

        private readonly ILogger logger;
        private readonly IGarmeVanServiceSystem garmeVanServiceSystem;
        private readonly AudioEndpointVolume endpointVolume;
        private AudioDeviceState state;
        private bool isDefault;

        public AudioDevice(MMDevice device, ILogger logger, IGarmeVanServiceSystem garmeVanServiceSystem)
        {
            this.logger = logger;
            this.garmeVanServiceSystem = garmeVanServiceSystem;
            DeviceId = device.DeviceID;
            Name = device.FriendlyName;
            IsPlaybackDevice = device.DataFlow == DataFlow.Render;
            state = (AudioDeviceState)(int)device.DeviceState;
            endpointVolume = AudioEndpointVolume.FromDevice(device);
        }

        public string DeviceId { get; }

        public string Name { get; private set; }

        public string DisplayName => Name;

        public bool IsPlaybackDevice { get; }

        public bool HasVolumeControl => endpointVolume != null;

        public AudioDeviceState State => state;

        public bool IsDefault => isDefault;

        public float Volume
        {
            get => endpointVolume.MasterVolumeLevelScalar;
            set
            {
                endpointVolume.MasterVolumeLevelScalar = Math.Max(0f, Math.Min(1f, value));
                VolumeChanged?.Invoke(this, Volume, IsMuted);
            }
        }

        public bool IsMuted
        {
            get => endpointVolume.IsMuted;
            set
            {
                endpointVolume.IsMuted = value;
                VolumeChanged?.Invoke(this, Volume, IsMuted);
            }
        }

        public event AudioDeviceVolumeChangedEventHandler VolumeChanged;
        public event DefaultAudioDeviceEventHandler IsDefaultChanged;
        public event AudioDeviceStateChangedEventHandler StateChanged;
        public event AudioDeviceNameChangedEventHandler NameChanged;

        public void Enable() => CallPolicyConfig(p => p.SetEndpointVisibility(DeviceId, true));

        public void Disable() => CallPolicyConfig(p => p.SetEndpointVisibility(DeviceId, false));

        public void SetAsDefault()
        {
            foreach (ERole role in Enum.GetValues(typeof(ERole)))
                CallPolicyConfig(p => p.SetDefaultEndpoint(DeviceId, role));
        }

        public void Rename(string newName)
        {
            // the endpoint's friendly name belongs to the OS; the name shown here follows it
            Name = newName;
            NameChanged?.Invoke(newName);
        }

        internal void SetState(DeviceState deviceState)
        {
            var newState = (AudioDeviceState)(int)deviceState;
            if (newState == state)
                return;
            state = newState;
            StateChanged?.Invoke(this, newState);
        }

        internal void UpdateDefaultFlag(string defaultDeviceId)
        {
            var newIsDefault = DeviceId == defaultDeviceId;
            if (newIsDefault == isDefault)
                return;
            isDefault = newIsDefault;
            IsDefaultChanged?.Invoke(this, newIsDefault);
        }

        private void CallPolicyConfig(Func<IPolicyConfigWin7, int> call)
        {
            var policyConfig = (IPolicyConfigWin7)Activator.CreateInstance(Type.GetTypeFromCLSID(PolicyConfigClassId, true));
            var result = call(policyConfig);
            if (result < 0)
            {
                logger.Error($"Audio policy call for '{Name}' failed: 0x{result:X8}", nameof(AudioDevice));
                throw new InvalidOperationException($"Audio policy call for '{Name}' failed: 0x{result:X8}");
            }
        }

        public void Dispose()
        {
            VolumeChanged = null;
            IsDefaultChanged = null;
            StateChanged = null;
            NameChanged = null;
        }
    }
}
