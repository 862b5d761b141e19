/*
 * Describes a request to play an audio file: the file path plus a speed ratio, with volume
 * inherited from PlaySettingsBase. SpeedRatio starts at 1, as Volume does, and neither is
 * range-checked.
 */
namespace GarmeVan.Modules.Contracts.Audio
{
    public class PlayAudioSettings : PlaySettingsBase
    {
        private string filePath;
        private float speedRatio = 1f;

        public string FilePath
        {
            get
            {
                return this.filePath;
            }

            set
            {
                this.filePath = value;
            }
        }

        public float SpeedRatio
        {
            get
            {
                return this.speedRatio;
            }

            set
            {
                this.speedRatio = value;
            }
        }
    }
}
