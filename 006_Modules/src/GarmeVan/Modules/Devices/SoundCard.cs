using System.Media;
using DryIoc;
using JsonRPC;
using GarmeVan.Modules.Contracts.Devices;

namespace GarmeVan.Modules.Devices
{
    /// <summary>
    /// Plays system sounds and sound files.
    /// </summary>
    [RPC("garmeVan.io.devices.device.soundCard", CacheType.None)]
    [Device("SoundCard")]
    public class SoundCard : DeviceBase
    {
        public SoundCard(DeviceRegistrationData registrationData, IContainer container) : base(registrationData, container)
        {
        }

        protected override void OnStart()
        {
        }

        protected override void OnStop()
        {
        }

        /// <summary>
        /// Plays a default system sound.
        /// </summary>
        [RPC]
        public void Beep()
        {
            SystemSounds.Beep.Play();
        }

        /// <summary>
        /// Plays the specified sound (.wav file).
        /// </summary>
        /// <param name="filePath">The path of the sound file.</param>
        [RPC]
        public void Play(string filePath)
        {
            var player = new SoundPlayer(filePath);
            player.Play();
        }
    }
}
