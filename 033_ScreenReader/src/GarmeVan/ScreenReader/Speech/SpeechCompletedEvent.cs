/*
 * Declares a parameterless, void callback signature for notifications that speech has completed.
 */
namespace GarmeVan.ScreenReader.Speech
{
    public delegate void SpeechCompletedEvent();
}
