/*
 * Wraps a System.Speech dictation engine, matches each recognized utterance against the loaded
 * phrase patterns and raises the result as an event. Creating, starting, stopping and releasing
 * the engine run through a shared window dispatcher, and the calling thread blocks until each step
 * finishes. Ensure builds or rebuilds the engine according to its mode and resumes listening if it
 * was active. Dispose releases the engine before disposing the dispatcher that the release runs
 * on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Recognition;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Modules.Contracts.SpeechRecognizer;



namespace GarmeVan.Modules.SpeechRecognizer.Engines
{
    public class Simple : SpeechRecognizerEngineBase
    {
        private SpeechRecognitionEngine _engine;
        private readonly object _lockObject = new object();
        private readonly ISharedDispatcher _dispatcher = SharedDispatchers.GetSharedWindowDispatcher(nameof(Simple));


        /// <summary>
        /// AlreadyCreated rebuilds only an existing engine and NotYetCreated builds only when none
        /// exists; any other mode value falls through and rebuilds. The old engine is released
        /// first, so its handler is detached and it is disposed before a replacement is assigned.
        /// </summary>
        protected override void Ensure(CreateEngineWhen mode)
        {
            _dispatcher.Invoke(async () =>
            {
                if (mode == CreateEngineWhen.AlreadyCreated && _engine == null)
                {
                    // engine not created yet
                    return;
                }
                if (mode == CreateEngineWhen.NotYetCreated && _engine != null)
                {
                    // engine already exists
                    return;
                }

                //recreate engine
                await ReleaseEngineAsync();
                // If no installed recognizer matches, the error is logged and _engine stays null
                // after the release above, so later start and stop calls do nothing.
                var culture = GetCultureInfo(language);
                if (culture == null)
                {
                    TriggerLogGenerated(LogEntry.Error($"Could not find an installed recognizer for language '{language}'", nameof(Simple), LogType.Error));
                    return;
                }
                try
                {
                    _engine = new SpeechRecognitionEngine(culture);
                    _engine.SpeechRecognized += _engine_SpeechRecognized;

                    // The dictation grammar accepts free speech rather than a fixed phrase list;
                    // mapping to a pattern happens afterwards in GetMatchingPattern.
                    var dictationGrammar = new GrammarBuilder();
                    dictationGrammar.AppendDictation();
                    _engine.LoadGrammar(new Grammar(dictationGrammar));
                    _engine.SetInputToDefaultAudioDevice();

                    //start if previously listening
                    if (isListening)
                        await StartListeningAsync_Internal();
                }
                catch (Exception ex)
                {
                    TriggerLogGenerated(LogEntry.Error($"Error during initializing SpeechRecognitionEngine - {ex}", nameof(Simple), LogType.Error));
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Results with null or empty text are dropped; otherwise the event is raised even when no
        /// pattern matches, with pattern and index both null.
        /// </summary>
        private void _engine_SpeechRecognized(object? sender, SpeechRecognizedEventArgs e)
        {
            if (e.Result == null)
                return;

            if (string.IsNullOrEmpty(e.Result.Text))
                return;

            var usedPattern = GetMatchingPattern(e.Result);

            var speechRecognizedEventArg = new SpeechRecognizedEventArg
            {
                UsedPattern = usedPattern.Key,
                UsedPatternPhraseIndex = usedPattern.Value,
                Text = e.Result.Text
            };

            TriggerSpeechRecognized(speechRecognizedEventArg);
        }

        /// <summary>
        /// Returns the first pattern in load order that has a phrase equal to the whole recognized
        /// text, ignoring case, together with that phrase's index. For example, the text "Open
        /// door" against phrases ["close door", "open door"] yields index 1. The lock serializes
        /// this with the dispatcher disposal in Dispose.
        /// </summary>
        private KeyValuePair<ISpeechRecognitionPattern?, int?> GetMatchingPattern(RecognitionResult recognitionResult)
        {
            lock (_lockObject)
            {
                var loadPatterns = SpeechRecognizer.LoadedPatterns;
                for (var i = 0; i < loadPatterns.Length; i++)
                {
                    var pattern = loadPatterns[i];
                    for (var j = 0; j < pattern.Phrases.Length; j++)
                    {
                        var phrase = pattern.Phrases[j];
                        if (!phrase.Equals(recognitionResult.Text, StringComparison.OrdinalIgnoreCase))
                            continue;
                        return new KeyValuePair<ISpeechRecognitionPattern?, int?>(pattern, j);
                    }
                }
            }

            return new KeyValuePair<ISpeechRecognitionPattern?, int?>(null, null);
        }


        /// <summary>
        /// Despite its name, this releases and disposes the engine rather than only stopping
        /// recognition.
        /// </summary>
        private void StopListeningAsync()
        {
            _dispatcher.Invoke(ReleaseEngineAsync).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The handler is detached before cancel and dispose, so a late result from this engine no
        /// longer reaches _engine_SpeechRecognized.
        /// </summary>
        private async Task ReleaseEngineAsync()
        {
            if (_engine != null)
            {
                _engine.SpeechRecognized -= _engine_SpeechRecognized;
                await StopListeningAsync_Internal();
                _engine.Dispose();
                _engine = null;
            }
        }

        protected override void StartListening()
        {
            _dispatcher.Invoke(StartListeningAsync_Internal).GetAwaiter().GetResult();
        }

        protected override void StopListening()
        {
            _dispatcher.Invoke(StopListeningAsync_Internal).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Multiple mode keeps recognizing after each phrase until cancelled. Exceptions, such as
        /// starting an engine that is already recognizing, are swallowed, and a null engine is a
        /// no-op.
        /// </summary>
        private Task StartListeningAsync_Internal()
        {
            try
            {
                _engine?.RecognizeAsync(RecognizeMode.Multiple);
            }
            catch (Exception)
            {
            }

            return Task.CompletedTask;
        }

        private Task StopListeningAsync_Internal()
        {
            try
            {
                _engine?.RecognizeAsyncCancel();
            }
            catch (Exception)
            {
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Matches the lowercased language as a prefix of each installed recognizer's culture name,
        /// then drops the last hyphen segment and retries. For example, "de-DE-x" finds no match,
        /// "de-de" then matches "de-DE", and a single segment with no match returns null.
        /// </summary>
        private CultureInfo? GetCultureInfo(string? language)
        {
            if (string.IsNullOrEmpty(language)) return null;

            language = language.ToLowerInvariant();

            var recognizer = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(a => a.Culture.Name.ToLowerInvariant().StartsWith(language));
            if (recognizer != null)
                return recognizer.Culture;

            var languageSplitIndex = language.Split('-');
            if (languageSplitIndex.Length <= 1) return null;

            var reduceLanguageString = string.Join("-", languageSplitIndex.Take(languageSplitIndex.Length - 1)); //reduce to "de-DE" from "de-DE-someDialect" to find generic installed language
            return GetCultureInfo(reduceLanguageString);
        }

        /// <summary>
        /// The base is disposed first, then the engine is released on the dispatcher, and the
        /// dispatcher is disposed last because the release needs it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            StopListeningAsync();
            lock (_lockObject) ((IDisposable)_dispatcher)?.Dispose();
        }
    }
}
