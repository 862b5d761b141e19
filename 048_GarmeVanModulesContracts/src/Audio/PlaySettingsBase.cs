namespace GarmeVan.Modules.Contracts.Audio
{
    public class PlaySettingsBase
    {
        private float volume = 1f;

        public float Volume
        {
            get
            {
                float result = this.volume;
                return result;
            }

            set
            {
                this.volume = value;
            }
        }
    }
}
