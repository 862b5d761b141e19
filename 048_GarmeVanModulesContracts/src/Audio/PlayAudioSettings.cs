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
                string result = this.filePath;
                return result;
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
                float result = this.speedRatio;
                return result;
            }

            set
            {
                this.speedRatio = value;
            }
        }
    }
}
