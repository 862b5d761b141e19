/*
 * Listen modes for speech recognition; the default value 0 is Auto.
 */
namespace GarmeVan.Configuration
{
    public enum SpeechRecognizerListenMode
    {
        Auto,
        Manual
    }
}
