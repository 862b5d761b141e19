namespace GarmeVan.Modules.Contracts.SpeechRecognizer
{
    /// <summary>
    /// Declares a speech-recognized callback that receives a SpeechRecognizedEventArg.
    /// </summary>
    public delegate void SpeechRecognizedEventHandler(SpeechRecognizedEventArg args);
}
