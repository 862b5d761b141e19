/*
 * Callback taking a single flag, isListening.
 */
namespace GarmeVan.Modules.Contracts.VirtualKeyboard
{
    public delegate void SpeechRecognizerSystemIsListeningChangedEventHandler(bool isListening);
}
