/*
 * Declares a parameterless, void-returning handler; IScreenReader's SpeechStarted uses a different
 * delegate type.
 */
namespace GarmeVan.ScreenReader
{
    public delegate void StartedSpeakingEventHandler();

}
