/*
 * Keeps a live, lock-guarded list of the machine's Core Audio endpoints and presents them as
 * playback and recording devices with combined mute and volume controls. InitializeSync enumerates
 * every endpoint into AudioDevice wrappers, with retries, then subscribes to the enumerator's
 * notifications so that later additions, removals, state changes and default switches update the
 * same list. Per-device volume, state and default-flag events are turned into class-level events.
 * FindInitialPlaybackDevice chooses a startup output from a registry-held id, a configured name
 * regex or a stored device name. Speech output and sound creation are also exposed here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CSCore.CoreAudioAPI;
using DryIoc;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts;
using GarmeVan.Modules.Contracts.Audio;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.Storage;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Audio
{
    public class Audio : IAudio, IDelayedInitializable, IDisposable
    {
        /// <summary>
        /// Guards internalDevices, enumerator and defaultPlaybackDeviceId; Monitor locks are
        /// reentrant, so properties that lock can call other properties that lock on the same
        /// thread.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// One wrapper per endpoint, matched by DeviceId in GetInternalDevice, so re-enumerating an
        /// endpoint updates its wrapper rather than adding a duplicate.
        /// </summary>
        private readonly List<AudioDevice> internalDevices = new List<AudioDevice>();

        private readonly ILogger logger;

        private readonly IGarmeVanServiceSystem garmeVanServiceSystem;

        private readonly IStorage storage;

        private readonly ILocalization localization;

        private readonly IEnvironment environment;

        private readonly IContainer container;

        /// <summary>
        /// Holds a device name read from storage under "DefaultPlaybackDeviceName", not an endpoint
        /// id; FindInitialPlaybackDevice compares it against device names through IsDeviceNamed.
        /// </summary>
        private string defaultPlaybackDeviceId;

        private MMDeviceEnumerator enumerator;

        private bool isInitialized;

        /// <summary>
        /// Only stores dependencies; the device list stays empty until Initialize or InitializeSync
        /// runs.
        /// </summary>
        public Audio(ILogger logger, IStorage storage, ILocalization localization, IEnvironment environment,
            IGarmeVanServiceSystem garmeVanServiceSystem, IContainer container)
        {
            this.logger = logger;
            this.storage = storage;
            this.localization = localization;
            this.environment = environment;
            this.garmeVanServiceSystem = garmeVanServiceSystem;
            this.container = container;
        }

        public event VolumeChangedEventHandler PlaybackVolumeChanged;

        public event VolumeChangedEventHandler RecordingVolumeChanged;

        public event AudioDeviceEventHandler DefaultPlaybackDeviceChanged;

        public event AudioDeviceEventHandler DefaultRecordingDeviceChanged;

        public event AudioDeviceEventHandler DeviceAdded;

        public event AudioDeviceEventHandler DeviceRemoved;

        public event AudioDeviceStateChangedEventHandler DeviceStateChanged;

        /// <summary>
        /// Reads and writes RegistryAccess on every access; no copy is kept in this instance.
        /// </summary>
        public float? ClientSpecificInitialPlaybackVolumeOverride
        {
            get => RegistryAccess.ClientSpecificInitialPlaybackVolumeOverride;
            set => RegistryAccess.ClientSpecificInitialPlaybackVolumeOverride = value;
        }

        public string ClientSpecificDefaultPlaybackDeviceId
        {
            get => RegistryAccess.ClientSpecificDefaultPlaybackDeviceId;
            set => RegistryAccess.ClientSpecificDefaultPlaybackDeviceId = value;
        }

        public bool CanPlayback
        {
            get
            {
                lock (syncRoot)
                    return PlaybackDevices.Any();
            }
        }

        public bool CanRecord
        {
            get
            {
                lock (syncRoot)
                    return RecordingDevices.Any();
            }
        }

        public bool IsPlaybackMuted
        {
            // All on an empty sequence is true, so with no active device that has volume control
            // this reports muted.
            get
            {
                lock (syncRoot)
                    return PlaybackDevices.Where(a => a.HasVolumeControl && a.State == AudioDeviceState.Active)
                        .All(a => a.IsMuted);
            }
            // Inactive devices and devices without volume control are skipped, so they keep their
            // own mute state.
            set
            {
                lock (syncRoot)
                    foreach (IAudioDevice audioDevice in PlaybackDevices.Where(a =>
                        a.HasVolumeControl && a.State == AudioDeviceState.Active))
                        audioDevice.IsMuted = value;
            }
        }

        public bool IsRecordingMuted
        {
            get
            {
                lock (syncRoot)
                    return RecordingDevices.Where(a => a.HasVolumeControl && a.State == AudioDeviceState.Active)
                        .All(a => a.IsMuted);
            }
            set
            {
                lock (syncRoot)
                    foreach (IAudioDevice audioDevice in RecordingDevices.Where(a =>
                        a.HasVolumeControl && a.State == AudioDeviceState.Active))
                        audioDevice.IsMuted = value;
            }
        }

        public float PlaybackVolume
        {
            get
            {
                // DefaultIfEmpty makes the result 0 when no active device has volume control; two
                // active devices at 0.4 and 0.8 give 0.6.
                lock (syncRoot)
                    return PlaybackDevices.Where(a => a.State == AudioDeviceState.Active && a.HasVolumeControl)
                        .Select(a => a.Volume).DefaultIfEmpty().Average();
            }
            set
            {
                // Writes the same level to every active, controllable device, so a later read
                // returns that value even if the devices previously differed.
                lock (syncRoot)
                    foreach (IAudioDevice audioDevice in PlaybackDevices.Where(a =>
                        a.HasVolumeControl && a.State == AudioDeviceState.Active))
                        audioDevice.Volume = value;
            }
        }

        public float RecordingVolume
        {
            get
            {
                lock (syncRoot)
                    return RecordingDevices.Where(a => a.State == AudioDeviceState.Active && a.HasVolumeControl)
                        .Select(a => a.Volume).DefaultIfEmpty().Average();
            }
            set
            {
                lock (syncRoot)
                    foreach (IAudioDevice audioDevice in RecordingDevices.Where(a =>
                        a.HasVolumeControl && a.State == AudioDeviceState.Active))
                        audioDevice.Volume = value;
            }
        }

        public IAudioDevice[] PlaybackDevices
        {
            get
            {
                // Every call builds a new sorted array, so callers get a snapshot that later
                // device changes do not alter.
                lock (syncRoot)
                    return GetUnifiedInternalDevices().Where(a => a.IsPlaybackDevice).ToArray();
            }
        }

        public IAudioDevice[] RecordingDevices
        {
            get
            {
                lock (syncRoot)
                    return GetUnifiedInternalDevices().Where(a => !a.IsPlaybackDevice).ToArray();
            }
        }

        public IAudioDevice[] All
        {
            get
            {
                lock (syncRoot)
                    return GetUnifiedInternalDevices().ToArray();
            }
        }

        public IAudioDevice DefaultPlaybackDevice
        {
            get
            {
                // If several devices carry the default flag, the first in
                // GetUnifiedInternalDevices order wins, meaning an active one ahead of a disabled
                // one.
                lock (syncRoot)
                    return PlaybackDevices.FirstOrDefault(a => a.IsDefault);
            }
        }

        public IAudioDevice DefaultRecordingDevice
        {
            get
            {
                lock (syncRoot)
                    return RecordingDevices.FirstOrDefault(a => a.IsDefault);
            }
        }

        /// <summary>
        /// Orders by state rank (Active 0, Disabled 1, UnPlugged 2, NotPresent 3, anything else 4)
        /// and then by name, so an active device named "Z" precedes an unplugged device named "A".
        /// Callers hold syncRoot, because the query runs over the live list.
        /// </summary>
        private IEnumerable<IAudioDevice> GetUnifiedInternalDevices()
        {
            return internalDevices.OrderBy(a =>
            {
                switch (a.State)
                {
                    case AudioDeviceState.Active:
                        return 0;
                    case AudioDeviceState.Disabled:
                        return 1;
                    case AudioDeviceState.UnPlugged:
                        return 2;
                    case AudioDeviceState.NotPresent:
                        return 3;
                    default:
                        return 4;
                }
            }).ThenBy(a => a.Name);
        }

        /// <summary>
        /// Three sources are tried in order, and a source only wins with an active device: the
        /// registry-held endpoint id, then the configured name regex (playback devices only), then
        /// the name stored during initialization.
        /// </summary>
        public IAudioDevice FindInitialPlaybackDevice()
        {
            IAudioDevice audioDevice;
            string clientSpecificDeviceId = ClientSpecificDefaultPlaybackDeviceId;
            if (!string.IsNullOrEmpty(clientSpecificDeviceId))
            {
                lock (syncRoot)
                    audioDevice = PlaybackDevices.FirstOrDefault(a =>
                        a.State == AudioDeviceState.Active && a.DeviceId == clientSpecificDeviceId);
                if (audioDevice != null)
                    return audioDevice;
            }

            // Throws if GarmeVanConfig is not registered in the container, because
            // IfUnresolved.Throw is passed.
            GarmeVanConfig config = container.Resolve<GarmeVanConfig>(IfUnresolved.Throw);
            if (!string.IsNullOrEmpty(config.System.Audio.DefaultPlaybackDeviceRegex))
            {
                audioDevice = FindDeviceByFilter(config.System.Audio.DefaultPlaybackDeviceRegex, true, false);
                if (audioDevice != null && audioDevice.State == AudioDeviceState.Active)
                    return audioDevice;
            }

            lock (syncRoot)
            {
                // Null when initialization has not yet run, or when no default playback device
                // existed and nothing was stored, so there is no third fallback.
                if (defaultPlaybackDeviceId == null)
                    return null;
                audioDevice = PlaybackDevices.FirstOrDefault(
                    a => a.State == AudioDeviceState.Active && IsDeviceNamed(a, defaultPlaybackDeviceId));
            }

            return audioDevice;
        }

        /// <summary>
        /// The two flags select the search set: playback only gives PlaybackDevices, input only
        /// gives RecordingDevices, both give all devices, neither gives an empty set and so a null
        /// result. The first match follows GetUnifiedInternalDevices order.
        /// </summary>
        public IAudioDevice FindDeviceByFilter(string regexpString, bool playbackDevice, bool inputDevice)
        {
            IAudioDevice audioDevice;
            lock (syncRoot)
            {
                if (regexpString == null || regexpString == string.Empty)
                {
                    audioDevice = null;
                }
                else
                {
                    // The pattern is matched anywhere in the name, unanchored; an invalid pattern
                    // throws ArgumentException from the Regex constructor.
                    Regex regexp = new Regex(regexpString);
                    IEnumerable<IAudioDevice> enumerable = !playbackDevice || inputDevice
                        ? (!playbackDevice && inputDevice
                            ? (IEnumerable<IAudioDevice>)RecordingDevices
                            : (playbackDevice || inputDevice ? GetUnifiedInternalDevices() : Array.Empty<IAudioDevice>()))
                        : PlaybackDevices;
                    audioDevice = enumerable.FirstOrDefault(a =>
                        a != null && !string.IsNullOrEmpty(a.Name) && regexp.IsMatch(a.Name));
                }
            }

            return audioDevice;
        }

        /// <summary>
        /// Runs once: the enumerator null check makes repeat calls return at once, and holding
        /// syncRoot for the whole body blocks device queries until the list is built.
        /// </summary>
        public void InitializeSync()
        {
            const int MaxRetries = 10;
            lock (syncRoot)
            {
                if (enumerator != null)
                    return;
                // Each attempt creates a fresh enumerator; devices added by a failed attempt stay
                // in the list, and the next attempt updates them by DeviceId.
                for (int retryCount = 0; retryCount < MaxRetries; retryCount++)
                {
                    try
                    {
                        enumerator = new MMDeviceEnumerator();
                        // Non-active states are included, so disabled, unplugged and absent
                        // endpoints appear in the lists with their state.
                        foreach (MMDevice mmDevice in enumerator.EnumAudioEndpoints(
                            DataFlow.All,
                            DeviceState.Active | DeviceState.Disabled | DeviceState.NotPresent | DeviceState.Unplugged))
                            SetOrCreateInternalDevice(mmDevice);

                        break;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(string.Format(Translations.Audio_InitializeAudio_Exception_therror, ex),
                            null, LogType.Other, null);
                        // On the last attempt the loop ends before the dispose below, so an
                        // enumerator created in that attempt is kept and the subscriptions that
                        // follow still run.
                        if (retryCount + 1 == MaxRetries)
                            break;
                        logger.Error(string.Format(
                            Translations
                                .Audio_InitializeAudio_AnMMDevice_updateproblem_WillRetry10TimesAfterAFiveSe,
                            10 - (retryCount + 1)), null, LogType.Other, null);
                        // Disposed and cleared so the next attempt starts fresh and the
                        // early-return check stays false.
                        enumerator?.Dispose();
                        enumerator = null;
                        System.Threading.Thread.Sleep(TimeSpan.FromSeconds(1.0));
                    }
                }

                if (enumerator != null)
                {
                    // Handlers are attached only after the initial enumeration, so notifications
                    // raised during enumeration are not handled.
                    enumerator.DefaultDeviceChanged += DefaultDeviceChanged;
                    enumerator.DeviceRemoved += EnumeratorDeviceRemoved;
                    enumerator.DeviceAdded += EnumeratorDeviceAdded;
                    enumerator.DeviceStateChanged += EnumeratorDeviceStateChanged;
                    try
                    {
                        // Only the Console role is read here; the notification handler later
                        // accepts changes for any role. A failure, such as there being no render
                        // endpoint, is swallowed and leaves every device's default flag unchanged.
                        MMDevice defaultAudioEndpoint =
                            enumerator.GetDefaultAudioEndpoint(DataFlow.Render, CSCore.CoreAudioAPI.Role.Console);
                        try
                        {
                            SetOrUpdateDefaultDevice(DataFlow.Render, defaultAudioEndpoint.DeviceID);
                        }
                        finally
                        {
                            // The endpoint object is used only for its DeviceID, so it is released
                            // even if updating the flags throws.
                            defaultAudioEndpoint?.Dispose();
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        // Same as the render case, for the default capture endpoint.
                        MMDevice defaultAudioEndpoint =
                            enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, CSCore.CoreAudioAPI.Role.Console);
                        try
                        {
                            SetOrUpdateDefaultDevice(DataFlow.Capture, defaultAudioEndpoint.DeviceID);
                        }
                        finally
                        {
                            defaultAudioEndpoint?.Dispose();
                        }
                    }
                    catch
                    {
                    }
                }

                // Needs the default flags set above; it is null when no playback device is marked
                // default.
                string name = DefaultPlaybackDevice?.Name;
                defaultPlaybackDeviceId = (string)storage
                    .FindOrCreate("DefaultPlaybackDeviceName", (JToken)name, true, false)
                    .Value;
                // Set even when every enumeration attempt failed, so callers cannot take this as a
                // sign that devices were found.
                IsInitialized = true;
            }
        }

        /// <summary>
        /// A state-change notification for an unknown endpoint adds it, because
        /// SetOrCreateInternalDevice creates missing wrappers.
        /// </summary>
        private void EnumeratorDeviceStateChanged(object sender, DeviceStateChangedEventArgs e)
        {
            if (!e.TryGetDevice(out MMDevice mmdevice))
                return;
            SetOrCreateInternalDevice(mmdevice);
        }

        /// <summary>
        /// The wrapper is removed and its handlers detached under the lock, but DeviceRemoved runs
        /// outside it, so subscribers may query this object without blocking, and the wrapper is
        /// disposed only after they have seen it.
        /// </summary>
        private void RemoveInternalDevice(MMDevice mmdevice)
        {
            AudioDevice internalDevice;
            lock (syncRoot)
            {
                internalDevice = GetInternalDevice(mmdevice);
                if (internalDevice == null)
                    return;
                internalDevices.Remove(internalDevice);
                internalDevice.VolumeChanged -= OnVolumeChanged;
                internalDevice.StateChanged -= OnAudioDeviceStateChanged;
                internalDevice.IsDefaultChanged -= OnIsDefaultChanged;
            }

            DeviceRemoved?.Invoke(internalDevice);
            internalDevice.Dispose();
        }

        /// <summary>
        /// DeviceAdded is raised while syncRoot is still held, so its handlers run inside the lock.
        /// </summary>
        private void SetOrCreateInternalDevice(MMDevice mmdevice)
        {
            lock (syncRoot)
            {
                if (!(GetInternalDevice(mmdevice) is AudioDevice internalDevice))
                {
                    // The incoming MMDevice is handed to the new wrapper and not disposed here.
                    internalDevice = new AudioDevice(mmdevice, logger, garmeVanServiceSystem);
                    internalDevice.VolumeChanged += OnVolumeChanged;
                    internalDevice.StateChanged += OnAudioDeviceStateChanged;
                    internalDevice.IsDefaultChanged += OnIsDefaultChanged;
                    internalDevices.Add(internalDevice);
                    DeviceAdded?.Invoke(internalDevice);
                }
                else
                {
                    // For a known endpoint only the state is copied, and the duplicate MMDevice is
                    // released since the existing wrapper already has its own.
                    internalDevice.SetState(mmdevice.DeviceState);
                    mmdevice.Dispose();
                }
            }
        }

        /// <summary>
        /// Raises nothing when a device loses the default flag; subscribers hear only about the
        /// device that gained it.
        /// </summary>
        private void OnIsDefaultChanged(IAudioDevice audioDevice, bool isDefaultDevice)
        {
            if (!isDefaultDevice)
                return;
            if (audioDevice.IsPlaybackDevice)
            {
                DefaultPlaybackDeviceChanged?.Invoke(audioDevice);
            }
            else
                DefaultRecordingDeviceChanged?.Invoke(audioDevice);
        }

        private void OnAudioDeviceStateChanged(IAudioDevice sender, AudioDeviceState state)
        {
            if (DeviceStateChanged == null)
                return;
            DeviceStateChanged(sender, state);
        }

        /// <summary>
        /// Matches on endpoint id, so the same endpoint from a new enumeration resolves to its
        /// existing wrapper.
        /// </summary>
        private AudioDevice GetInternalDevice(MMDevice mmDevice)
        {
            lock (syncRoot)
                return internalDevices.FirstOrDefault(a => a.DeviceId == mmDevice.DeviceID);
        }

        private void EnumeratorDeviceAdded(object sender, DeviceNotificationEventArgs e)
        {
            if (!e.TryGetDevice(out MMDevice mmdevice))
                return;
            SetOrCreateInternalDevice(mmdevice);
        }

        private void EnumeratorDeviceRemoved(object sender, DeviceNotificationEventArgs e)
        {
            if (!e.TryGetDevice(out MMDevice mmdevice))
                return;
            RemoveInternalDevice(mmdevice);
            // The notification's MMDevice is released here in every case where it was obtained,
            // whether or not a wrapper was found.
            mmdevice.Dispose();
        }

        public bool IsInitialized
        {
            get => isInitialized;
            private set => isInitialized = value;
        }

        /// <summary>
        /// Exceptions from updating default flags are swallowed, keeping failures out of the
        /// enumerator's notification callback.
        /// </summary>
        private void DefaultDeviceChanged(object sender, DefaultDeviceChangedEventArgs e)
        {
            try
            {
                SetOrUpdateDefaultDevice(e.DataFlow, e.DeviceId);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Every device of the matching flow is given the new id, so one device can set its flag
        /// while the previously flagged device can clear its own. Cast cannot fail because the list
        /// holds only AudioDevice. Flows other than Render and Capture are ignored.
        /// </summary>
        private void SetOrUpdateDefaultDevice(DataFlow dataFlow, string deviceId)
        {
            switch (dataFlow)
            {
                case DataFlow.Render:
                    foreach (AudioDevice audioDevice in PlaybackDevices.Cast<AudioDevice>())
                        audioDevice?.UpdateDefaultFlag(deviceId);
                    break;
                case DataFlow.Capture:
                    foreach (AudioDevice audioDevice in RecordingDevices.Cast<AudioDevice>())
                        audioDevice?.UpdateDefaultFlag(deviceId);
                    break;
            }
        }

        /// <summary>
        /// Reports the re-aggregated average and mute state for the whole direction, not the
        /// sender's own values: with devices at 0.2 and 0.6, a change to 0.6 on the first reports
        /// 0.6, and a change to 0.4 reports 0.5.
        /// </summary>
        private void OnVolumeChanged(IAudioDevice sender, float volume, bool isMuted)
        {
            if (sender.IsPlaybackDevice)
            {
                PlaybackVolumeChanged?.Invoke(PlaybackVolume, IsPlaybackMuted);
            }
            else
                RecordingVolumeChanged?.Invoke(RecordingVolume, IsRecordingMuted);
        }

        /// <summary>
        /// Runs InitializeSync on the thread pool; with repeated failures that can take about nine
        /// one-second waits.
        /// </summary>
        public Task Initialize()
        {
            return Task.Run(InitializeSync);
        }

        /// <summary>
        /// The task finishes when speech completes, fails or is cancelled. FinishSpeech can run
        /// from both the completion event and the cancellation callback; the Try* calls keep only
        /// the first outcome, and clearing speechSynthesizer under soundSyncRoot means the
        /// synthesizer is disposed once.
        /// </summary>
        public Task SpeakAsync(SpeakTextSettings settings, CancellationToken cancellationToken = default)
        {
            TaskCompletionSource<object> completionSource = new TaskCompletionSource<object>();
            object soundSyncRoot = new object();
            SpeechSynthesizer speechSynthesizer = new SpeechSynthesizer();
            speechSynthesizer.SpeakCompleted += (o, args) => FinishSpeech(args.Error);
            speechSynthesizer.SetOutputToDefaultAudioDevice();
            speechSynthesizer.Rate = settings.Rate;
            // An empty Language falls back to the current localization language; an unknown
            // culture name makes GetCultureInfo throw before anything is spoken.
            PromptBuilder promptBuilder = new PromptBuilder(CultureInfo.GetCultureInfo(
                string.IsNullOrEmpty(settings.Language) ? localization.CurrentLanguage : settings.Language));
            // When both Text and Ssml are set, both are spoken, text first.
            if (!string.IsNullOrEmpty(settings.Text))
                promptBuilder.AppendText(settings.Text);
            if (!string.IsNullOrEmpty(settings.Ssml))
                promptBuilder.AppendSsml(settings.Ssml);
            speechSynthesizer.SpeakAsync(promptBuilder);
            // Registered after SpeakAsync starts; a token that is already cancelled runs this
            // callback at once, which cancels the task and stops the speech just begun.
            cancellationToken.Register(() =>
            {
                completionSource.TrySetCanceled();
                FinishSpeech();
            });
            return completionSource.Task;

            void FinishSpeech(Exception ex = null)
            {
                if (ex != null)
                    completionSource.TrySetException(ex);
                else
                    completionSource.TrySetResult(null);
                lock (soundSyncRoot)
                {
                    SpeechSynthesizer synthesizer = speechSynthesizer;
                    synthesizer?.SpeakAsyncCancelAll();
                    synthesizer?.Dispose();
                    speechSynthesizer = null;
                }
            }
        }

        /// <summary>
        /// Mutates the caller's settings: an empty or whitespace path is replaced by the expanded
        /// "%onlinemedia%" value before the Sound is built.
        /// </summary>
        public ISound CreateSound(PlayAudioSettings settings)
        {
            if (string.IsNullOrWhiteSpace(settings.FilePath))
                settings.FilePath = environment.Expand("%onlinemedia%");
            return new Sound(settings, this);
        }

        /// <summary>
        /// Does nothing if no enumerator exists, for example before initialization.
        /// </summary>
        public void Dispose()
        {
            lock (syncRoot)
            {
                if (enumerator == null)
                    return;
                enumerator.DefaultDeviceChanged -= DefaultDeviceChanged;
                enumerator.DeviceRemoved -= EnumeratorDeviceRemoved;
                enumerator.DeviceAdded -= EnumeratorDeviceAdded;
                // Wrappers stay in internalDevices after being disposed here.
                foreach (AudioDevice internalDevice in internalDevices)
                {
                    internalDevice.VolumeChanged -= OnVolumeChanged;
                    internalDevice.Dispose();
                }

                enumerator.Dispose();
            }
        }

        /// <summary>
        /// An exact, case-sensitive comparison against the device name; a device with a null or
        /// empty name never matches, even when the stored value is empty.
        /// </summary>
        internal static bool IsDeviceNamed(IAudioDevice device, string defaultPlaybackDeviceId)
        {
            return device != null && !string.IsNullOrEmpty(device.Name) && device.Name == defaultPlaybackDeviceId;
        }

        /// <summary>
        /// An unanchored regex test on the device name; a null device or an empty name never
        /// matches.
        /// </summary>
        internal static bool IsDeviceMatching(IAudioDevice device, Regex regexp)
        {
            return device != null && !string.IsNullOrEmpty(device.Name) && regexp.IsMatch(device.Name);
        }
    }
}
