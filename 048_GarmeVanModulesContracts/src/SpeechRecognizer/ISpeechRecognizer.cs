/*
 * Declares the speech recognizer over JSON-RPC. Listening is switched either through the
 * IsListening property or through the start and stop calls. Patterns are created, added and
 * removed, and recognized speech is reported either for a matching pattern or without one.
 */
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.SpeechRecognizer
{
    [RPC("garmeVan.speechRecognizer")]
    public interface ISpeechRecognizer
    {
        [RPC]
        bool IsListening { get; set; }

        [RPC]
        Task StartListenAsync();

        [RPC]
        Task StopListenAsync();

        [RPC]
        string Language { get; set; }

        [RPC]
        ISpeechRecognitionPattern[] LoadedPatterns { get; }

        [RPC]
        event SpeechRecognizedEventHandler SpeechRecognized;

        [RPC]
        event SpeechRecognizedEventHandler SpeechWithoutPatternRecognized;

        [RPC]
        event SpeechRecognizerSystemIsListeningChangedEventHandler IsListeningChanged;

        /// <summary>
        /// CreatePattern and AddNewPattern take the same arguments, and both default
        /// languageRestriction to null.
        /// </summary>
        [RPC]
        ISpeechRecognitionPattern CreatePattern(string name, string[] phrases, string languageRestriction = null);

        [RPC]
        ISpeechRecognitionPattern AddNewPattern(string name, string[] phrases, string languageRestriction = null);

        [RPC]
        void AddPattern(ISpeechRecognitionPattern pattern);

        [RPC]
        void RemovePattern(ISpeechRecognitionPattern pattern);
    }
}
