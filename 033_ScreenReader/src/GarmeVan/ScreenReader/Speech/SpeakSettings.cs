/*
 * Adds a SpeakMode value to the Append flag inherited from BaseSpeakSettings.
 */
using System.Speech.Synthesis;

namespace GarmeVan.ScreenReader.Speech
{
    public sealed class SpeakSettings : BaseSpeakSettings
    {
        private SpeakMode m_SpeakMode;

        public SpeakMode SpeakMode
        {
            get => m_SpeakMode;
            set => m_SpeakMode = value;
        }
    }
}
