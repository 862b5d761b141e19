namespace GarmeVan.Modules.Contracts.SpeechRecognizer
{
    /// <summary>
    /// Declares a callback that carries the recognizer's listening state as a bool.
    /// </summary>
    public delegate void SpeechRecognizerSystemIsListeningChangedEventHandler(bool isListening);
}
