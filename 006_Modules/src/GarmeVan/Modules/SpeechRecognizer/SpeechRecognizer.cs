/*
 * Builds a recognizer from the configuration: CreateEngine picks the engine, and one pattern is
 * registered for each configured language. Text that matches no pattern can be typed through the
 * virtual keyboard. The recognizer's Language follows the current keyboard layout, and its log
 * entries go to the logger.
 */
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Input;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.SpeechRecognizer;
using GarmeVan.Modules.Contracts.VirtualKeyboard;
using System.Linq;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

namespace GarmeVan.Modules.SpeechRecognizer
{
    public class SpeechRecognizer : SpeechRecognizerBase
    {

        private readonly IVirtualKeyboard _virtualKeyboard;
        private readonly ILogger _logger;

        public SpeechRecognizer(GarmeVanConfig config, IKeyboardLayouts keyboardLayouts, IVirtualKeyboard virtualKeyboard, ILogger logger) : base(CreateEngine(config))
        {
            _virtualKeyboard = virtualKeyboard;
            _logger = logger;

            // Each entry adds a pattern, and each added pattern reports to the engine that it
            // needs recreating.
            foreach (var commandsByLanguage in config.SpeechRecognizer.CommandsByLanguage)
                AddPatternForAutoDetectLanguage(commandsByLanguage);

            if (config.SpeechRecognizer.EmitDetectedText)
            {
                // pass on detected texts which are not part of a pattern
                // by using this instance to have a fixed language for the emitted output
                SpeechWithoutPatternRecognized += _ => _virtualKeyboard.SynthesizeText(_.Text);
            }

            // This sets the starting language from the current layout. The Changed subscription
            // then keeps it updated with the same two-letter name.
            Language = keyboardLayouts.Current.TwoLetterISOLanguageName;
            keyboardLayouts.Changed += OnCurrentInputLanguageChanged;

            // Subscribing here sends the base class's log entries, including those forwarded from
            // the engine, to the injected logger.
            LogGenerated += OnLogGenerated;
        }

        private void OnLogGenerated(LogEntry logEntry)
        {
            _logger.WriteLog(logEntry);
        }

        private void OnCurrentInputLanguageChanged(IKeyboardLayout current)
        {
            Language = current.TwoLetterISOLanguageName;
        }

        private void AddPatternForAutoDetectLanguage(SpeechRecognizerCommandsByLanguageConfig config)
        {
            // Only the command phrases are lower-cased here; CommandPhrase itself is used as
            // configured.
            var phrases = config.Commands.Select(_ => _.Phrase.ToLowerInvariant()).ToArray();

            // The pattern is named "autoDetect_" plus the language. Each phrase gets the command
            // phrase and a space in front, so CommandPhrase "computer" with command "Open" gives
            // "computer open". The pattern only applies to config.Language.
            var pattern = AddNewPattern($"autoDetect_{config.Language}", phrases.Select(_ => config.CommandPhrase + " " + _).ToArray(), config.Language);
            // A match on this pattern only writes a debug log entry.
            pattern.SpeechRecognized += eventArgs =>
            {
                _logger.WriteDebug($"Pattern: {eventArgs.Text}");
            };
        }
    }
}
