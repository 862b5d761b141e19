namespace GarmeVan.Modules.Contracts.Audio
{
	/// <summary>
	/// This event handler is triggered when something happens with an audio device.
	/// </summary>
	/// <param name="device">The device object that raised this event.</param>
	public delegate void AudioDeviceEventHandler(IAudioDevice device);


	/// <summary>
	/// This event handler contains what audio state the device changed to.
	/// </summary>
	/// <param name="device">The device object that raised this event.</param>
	/// <param name="state">The new device state.</param>
	public delegate void AudioDeviceStateChangedEventHandler(IAudioDevice device, AudioDeviceState state);


	/// <summary>
	/// Event handler for changes of the audio device volume.
	/// </summary>
	/// <param name="device">The device object that raised this event.</param>
	/// <param name="newVolume">The new volume state.</param>
	/// <param name="newMute">The new mute state.</param>
	public delegate void AudioDeviceVolumeChangedEventHandler(IAudioDevice device, float newVolume, bool newMute);


	/// <summary>
	/// Contains a new set audio device name (friendly name)
	/// </summary>
	/// <param name="newName">The new set audio device name.</param>
	public delegate void AudioDeviceNameChangedEventHandler(string newName);


	/// <summary>
	/// Eventhandler for changes of the audio device default state. The device could be
	/// the default device for multimedia or the default device for communication.
	/// </summary>
	/// <param name="device">Change event's audio device handle.</param>
	/// <param name="isDefault">Whether this audio device is default or not.</param>
	public delegate void DefaultAudioDeviceEventHandler(IAudioDevice device, bool isDefault);


	/// <summary>
	/// The state of an audio device. Mostly <see cref="Active" /> is used.
	/// </summary>
	[System.Flags]
	public enum AudioDeviceState
	{
		/// <summary>
		/// The device is active and can be used.
		/// </summary>
		Active = 0x1,

		/// <summary>
		/// The device is disabled.
		/// </summary>
		Disabled = 0x2,

		/// <summary>
		/// The device is not present (because it was unplugged from hardware layer).
		/// </summary>
		NotPresent = 0x4,

		/// <summary>
		/// The device is unplugged from hardware layer.
		/// </summary>
		UnPlugged = 0x8,
	}
}
