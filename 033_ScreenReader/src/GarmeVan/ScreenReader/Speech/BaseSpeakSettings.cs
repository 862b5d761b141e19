/*
 * Holds the Append flag that SpeakSettings inherits and adds a speak mode to.
 */
using System.Speech.Synthesis;

namespace GarmeVan.ScreenReader.Speech
{
    public class BaseSpeakSettings
    {
        private bool m_Append;

        public bool Append
        {
            get => m_Append;
            set => m_Append = value;
        }
    }
}
