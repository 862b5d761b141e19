/*
 * Immutable result with one flag, fixed at construction, that tells whether speaking is possible.
 */
using System.Speech.Synthesis;

namespace GarmeVan.ScreenReader.Speech
{
    public sealed class CanSpeakResponse
    {
        private readonly bool m_CanSpeak;

        public CanSpeakResponse(bool canSpeak)
        {
            m_CanSpeak = canSpeak;
        }

        public bool CanSpeak => m_CanSpeak;
    }
}
