namespace GarmeVan.Modules.Contracts.Audio
{
    public class SpeakTextSettings : PlaySettingsBase
    {
        private string text;
        private string ssml;
        private string language;
        private int rate;

        public string Text
        {
            get
            {
                string result = this.text;
                return result;
            }

            set
            {
                this.text = value;
            }
        }

        public string Ssml
        {
            get
            {
                string result = this.ssml;
                return result;
            }

            set
            {
                this.ssml = value;
            }
        }

        public string Language
        {
            get
            {
                string result = this.language;
                return result;
            }

            set
            {
                this.language = value;
            }
        }

        public int Rate
        {
            get
            {
                int result = this.rate;
                return result;
            }

            set
            {
                this.rate = value;
            }
        }
    }
}
