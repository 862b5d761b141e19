using GarmeVan.Modules.Contracts.Audio;
using JsonRPC;
using System.Threading.Tasks;
using System.Threading;


namespace GarmeVan.Modules.Contracts.Audio
{
	/// <summary>
	/// reflects any current audio settings associated with the Windows logon session.
	/// <br/> - encapsulates operations on Windows audio endpoint devices, such as : <br/> - playing sounds and text to speech <br/> - querying playback and recording devices <br/> - receiving audio device events <br/> - volume control
	/// </summary>
	[RPC("garmeVan.io.audio")]
	public interface IAudio : IDelayedInitializable
	{
		[RPC]
		float? ClientSpecificInitialPlaybackVolumeOverride { get; set; }

		[RPC]
		string ClientSpecificDefaultPlaybackDeviceId { get; set; }

		/// <summary>
		/// get/set the master volume used for audio playback in the Windows logon session
		/// </summary>
		[RPC]
		float PlaybackVolume { get; set; }

		/// <summary>
		/// get/set the volume used by the default microphone for audio recording in the Windows logon session
		/// </summary>
		[RPC]
		float RecordingVolume { get; set; }

		/// <summary>
		/// get/set the mute state of the master volume used for audio playback in the Windows logon session
		/// </summary>
		[RPC]
		bool IsPlaybackMuted { get; set; }

		/// <summary>
		/// get/set the mute state of the default microphone used for audio recording in the Windows logon session
		/// </summary>
		[RPC]
		bool IsRecordingMuted { get; set; }

		/// <summary>
		/// true if there is at least one audio playback device plugged in
		/// </summary>
		[RPC]
		bool CanPlayback { get; }

		/// <summary>
		/// true if there is at least one microphone recording device plugged in
		/// </summary>
		[RPC]
		bool CanRecord { get; }

		/// <summary>
		/// get all active Windows audio endpoint devices (playback / recording)
		/// </summary>
		[RPC]
		IAudioDevice[] All { get; }

		/// <summary>
		/// get all active Windows audio playback endpoint devices
		/// </summary>
		[RPC]
		IAudioDevice[] PlaybackDevices { get; }

		/// <summary>
		/// get all active Windows audio microphone endpoint devices
		/// </summary>
		[RPC]
		IAudioDevice[] RecordingDevices { get; }

		/// <summary>
		/// get the default Windows audio playback endpoint device
		/// </summary>
		[RPC]
		IAudioDevice DefaultPlaybackDevice { get; }

		/// <summary>
		/// get the default Windows audio microphone endpoint device
		/// </summary>
		[RPC]
		IAudioDevice DefaultRecordingDevice { get; }

		/// <summary>
		/// get an audio device matching the provided regular expression filter
		/// </summary>
		[RPC]
		IAudioDevice FindDeviceByFilter(string regexp, bool searchPlaybackDevice = true, bool searchRecordingDevice = true);

		[RPC]
		IAudioDevice FindInitialPlaybackDevice();

		/// <summary>
		/// raised whenever the playback volume (or mute state) changes
		/// </summary>
		[RPC]
		event VolumeChangedEventHandler PlaybackVolumeChanged;

		/// <summary>
		/// raised whenever the recording volume (or mute state) changes
		/// </summary>
		[RPC]
		event VolumeChangedEventHandler RecordingVolumeChanged;

		/// <summary>
		/// raised whenever the default audio playback device changes
		/// </summary>
		[RPC]
		event AudioDeviceEventHandler DefaultPlaybackDeviceChanged;

		/// <summary>
		/// raised whenever the default audio recording device changes
		/// </summary>
		[RPC]
		event AudioDeviceEventHandler DefaultRecordingDeviceChanged;

		/// <summary>
		/// raised whenever a new audio endpoint device is connected in the machine (e.g. : when the user plugs in a headset)
		/// </summary>
		[RPC]
		event AudioDeviceEventHandler DeviceAdded;

		/// <summary>
		/// raised whenever an existing audio endpoint device is disconnected from the machine (e.g. : when the user unplugs the headset)
		/// </summary>
		[RPC]
		event AudioDeviceEventHandler DeviceRemoved;

		/// <summary>
		/// raised whenever the state of an existing audio endpoint device changes
		/// </summary>
		[RPC]
		event AudioDeviceStateChangedEventHandler DeviceStateChanged;

		[RPC]
		Task SpeakAsync(SpeakTextSettings settings, CancellationToken cancellationToken = default);

		[RPC]
		ISound CreateSound(PlayAudioSettings settings);
	}
	/// <summary>
	/// represents an audio input or output device connected to the machine
	/// </summary>
	[RPC("garmeVan.io.audio.device")]
	public interface IAudioDevice : IRPCLifeTimeAwareInstance
	{
		/// <summary>
		/// the id used to identify this device
		/// </summary>
		[RPC(CacheType = CacheType.ImmutableProperty)]
		string DeviceId { get; }

		/// <summary>
		/// a human-readable name for this device
		/// </summary>
		[RPC]
		string Name { get; }

		[RPC]
		string DisplayName { get; }

		/// <summary>
		/// false for recording device endpoints such as "microphone", true for playback device endpoints like "loudspeakers" or "headphones"
		/// </summary>
		[RPC(CacheType = CacheType.ImmutableProperty)]
		bool IsPlaybackDevice { get; }

		/// <summary>
		/// the current volume of this device
		/// </summary>
		[RPC]
		float Volume { get; set; }

		/// <summary>
		/// is the current volume of this device muted
		/// </summary>
		[RPC]
		bool IsMuted { get; set; }

		/// <summary>
		/// returns true if volume control is available on this audio device
		/// </summary>
		[RPC]
		bool HasVolumeControl { get; }

		/// <summary>
		/// the current device's state (e.g. : disabled) <br/>
		/// <see cref="StateChanged"/>
		/// </summary>
		[RPC]
		AudioDeviceState State { get; }

		/// <summary>
		/// if true, this device is the default audio end point for the kind of device it represents (playback / recording)
		/// </summary>
		[RPC]
		bool IsDefault { get; }

		/// <summary>
		/// raised whenever this audio device's volume level (or mute state) changes
		/// </summary>
		[RPC]
		event AudioDeviceVolumeChangedEventHandler VolumeChanged;

		/// <summary>
		/// raised whenever this audio device becomes the default endpoint, or stops being the default
		/// </summary>
		[RPC]
		event DefaultAudioDeviceEventHandler IsDefaultChanged;

		[RPC]
		event AudioDeviceStateChangedEventHandler StateChanged;
		
		/// <summary>
		/// enable the audio device
		/// </summary>
		[RPC]
		void Enable();

		/// <summary>
		/// disable the audio device
		/// </summary>
		[RPC]
		void Disable();

		/// <summary>
		/// make the audio device the default device
		/// </summary>
		[RPC]
		void SetAsDefault();

		/// <summary>
		/// raised whenever this audio device's Name changes
		/// </summary>
		[RPC]
		event AudioDeviceNameChangedEventHandler NameChanged;

		[RPC]
		void Rename(string newName);
	}
	/// <summary>
	/// represents an audio playback controller (e.g. : play / stop)
	/// </summary>
	[RPC("garmeVan.io.audio.sound")]
	public interface ISound : IRPCLifeTimeBoundToOwningClientConnection
	{

		/// <summary>
		/// stop playing the current sound
		/// </summary>
        [RPC]
		void Stop();

		/// <summary>
		/// the sound's application level volume
		/// </summary>
        [RPC]
		float Volume { get; set; }
		/// <summary>
		/// the sound's application level playback speed
		/// </summary>
        [RPC]
		float SpeedRatio { get; set; }

		/// <summary>
		/// reload the sound
		/// </summary>
		[RPC]
		void Reload();

		/// <summary>
		/// raised once the sound has finished playing
		/// </summary>
        [RPC]
		event SoundEventHandler Ended;

        [RPC]
		Task PlayAsync(CancellationToken cancellationToken = default);
	}

	public delegate void VolumeChangedEventHandler(float newVolume, bool newMute);
	public delegate void SoundEventHandler(ISound sound);


}
