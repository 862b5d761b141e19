/*
 * Speech recognizer engines; the default value 0 is Cortana.
 */
namespace GarmeVan.Configuration
{
    public enum SpeechRecognizerEngine
    {
        Cortana,
        Simple,
        SimpleShared
    }
}
