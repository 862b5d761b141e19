/*
 * Holds the volume shared by the audio play settings types; it starts at 1 and isn't
 * range-checked.
 */
namespace GarmeVan.Modules.Contracts.Audio
{
    public class PlaySettingsBase
    {
        private float volume = 1f;

        public float Volume
        {
            get
            {
                return this.volume;
            }

            set
            {
                this.volume = value;
            }
        }
    }
}
