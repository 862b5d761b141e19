/*
 * Describes a request to speak text, carrying plain text, SSML markup, a language and a rate, with
 * volume from PlaySettingsBase. Text and Ssml are stored independently; this type doesn't choose
 * between them or check that only one is set. Rate starts at 0, and no property is validated.
 */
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
                return this.text;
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
                return this.ssml;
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
                return this.language;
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
                return this.rate;
            }

            set
            {
                this.rate = value;
            }
        }
    }
}
