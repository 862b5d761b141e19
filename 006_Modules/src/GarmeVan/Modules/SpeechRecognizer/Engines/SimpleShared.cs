/*
 * Wraps a shared System.Speech recognizer that uses a dictation grammar. It turns each recognition
 * into a SpeechRecognizedEventArg tagged with the matching loaded pattern. Engine creation,
 * teardown and listening changes are all sent to one shared window dispatcher, and the caller
 * blocks until the async work finishes there. Ensure rebuilds the engine in order: it tears down
 * any existing engine, resolves a culture from the inherited language field, and wires the
 * SpeechRecognized handler. _StopAll unhooks that handler before disposing the engine.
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
    public class SimpleShared : SpeechRecognizerEngineBase
    {
        /// <summary>
        /// Held while scanning the loaded patterns and while disposing the dispatcher.
        /// </summary>
        private readonly object _SpeechRecognitionEngineLock = new object();

        private System.Speech.Recognition.SpeechRecognizer _SpeechRecognitionEngine;
        /// <summary>
        /// Every engine operation in this class goes through this one dispatcher, including
        /// teardown in Dispose.
        /// </summary>
        private readonly ISharedDispatcher _dispatcher = SharedDispatchers.GetSharedWindowDispatcher(nameof(SimpleShared));

        /// <summary>
        /// Runs its body on the dispatcher and blocks the caller with GetResult until the async
        /// body completes, so the engine exists, or doesn't, by the time this returns.
        /// </summary>
        protected override void Ensure(CreateEngineWhen mode)
        {
            _dispatcher.Invoke<Task>(async () =>
            {
                // AlreadyCreated rebuilds only an existing engine, as after a language change or
                // an explicit recreation request. NotYetCreated builds one only when none exists,
                // so repeated calls with it do nothing.
                if ((mode == CreateEngineWhen.AlreadyCreated && _SpeechRecognitionEngine != null) || (mode == CreateEngineWhen.NotYetCreated && _SpeechRecognitionEngine == null))
                {
                    // The previous engine is torn down first, which leaves the field null, so an
                    // unresolvable culture below leaves no engine at all.
                    await _StopAll();

                    var culture = FindCulture(language);
                    if (culture == null)
                    {
                        TriggerLogGenerated(LogEntry.Error($"Culture for Language '{language}' not found.", nameof(SimpleShared), LogType.Misc));
                        return;
                    }

                    try
                    {
                        _SpeechRecognitionEngine = new System.Speech.Recognition.SpeechRecognizer();

                        _SpeechRecognitionEngine.SpeechRecognized += _SpeechRecognitionEngine_SpeechRecognized;

                        var grammarBuilder = new GrammarBuilder();
                        // A free dictation grammar accepts arbitrary speech; matching against the
                        // loaded patterns happens afterwards on the recognized text.
                        grammarBuilder.AppendDictation();
                        _SpeechRecognitionEngine.LoadGrammar(new Grammar(grammarBuilder));

                        // The IsListening setter stores the new value before calling Ensure, so an
                        // engine built while starting to listen picks up that state here.
                        if (isListening)
                        {
                            await _StartListening();
                        }
                    }
                    catch (Exception e)
                    {
                        TriggerLogGenerated(LogEntry.Error($"SpeechRecognition initialization failed: {e}", nameof(SimpleShared), LogType.Misc));
                    }
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Drops recognitions that arrive while not listening, as well as null results and empty
        /// text. Otherwise it reports the text with the first matching pattern, or with a null
        /// pattern and index when nothing matches.
        /// </summary>
        private void _SpeechRecognitionEngine_SpeechRecognized(object sender, SpeechRecognizedEventArgs e)
        {
            if (!IsListening)
            {
                return;
            }

            if (e.Result == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(e.Result.Text))
            {
                return;
            }

            var matchedPattern = FindMatchingPattern(e.Result);

            var ev = new SpeechRecognizedEventArg
            {
                UsedPattern = matchedPattern.Key,
                UsedPatternPhraseIndex = matchedPattern.Value,
                Text = e.Result.Text
            };

            TriggerSpeechRecognized(ev);
        }

        /// <summary>
        /// Returns the first pattern, in load order, that has a phrase equal to the text ignoring
        /// case, together with that phrase's index. For example, phrases ["open", "Close door"] and
        /// the text "close door" give index 1. When nothing matches, the default pair is returned,
        /// so Key and Value are both null.
        /// </summary>
        private KeyValuePair<ISpeechRecognitionPattern, int?> FindMatchingPattern(RecognitionResult result)
        {
            lock (_SpeechRecognitionEngineLock)
            {
                var patterns = SpeechRecognizer.LoadedPatterns;
                for (int i = 0; i < patterns.Length; i++)
                {
                    var pattern = patterns[i];
                    for (int j = 0; j < pattern.Phrases.Length; j++)
                    {
                        if (pattern.Phrases[j].Equals(result.Text, StringComparison.OrdinalIgnoreCase))
                        {
                            return new KeyValuePair<ISpeechRecognitionPattern, int?>(pattern, j);
                        }
                    }
                }

                return new KeyValuePair<ISpeechRecognitionPattern, int?>();
            }
        }

        /// <summary>
        /// Synchronous wrapper used by Dispose; it blocks until teardown has finished on the
        /// dispatcher.
        /// </summary>
        private void StopAll()
        {
            _dispatcher.Invoke<Task>(_StopAll).GetAwaiter().GetResult();
        }

        private async Task _StopAll()
        {
            if (_SpeechRecognitionEngine != null)
            {
                // The handler is unhooked before disposal so the old engine holds no reference
                // back into this object.
                _SpeechRecognitionEngine.SpeechRecognized -= _SpeechRecognitionEngine_SpeechRecognized;

                await _StopListening();

                _SpeechRecognitionEngine.Dispose();
                _SpeechRecognitionEngine = null;
            }
        }

        protected override void StartListening()
        {
            _dispatcher.Invoke<Task>(_StartListening).GetAwaiter().GetResult();
        }

        protected override void StopListening()
        {
            _dispatcher.Invoke<Task>(_StopListening).GetAwaiter().GetResult();
        }

        private async Task _StartListening()
        {
        }

        private async Task _StopListening()
        {
        }

        /// <summary>
        /// Lowercases the tag and takes the first installed recognizer whose culture name starts
        /// with it. If there is none, it drops the last hyphen segment and retries. For example,
        /// "EN-GB" with only en-US installed: "en-gb" misses, then "en" matches en-US. Null, empty,
        /// or a single unmatched segment gives null.
        /// </summary>
        private CultureInfo FindCulture(string language)
        {
            if (string.IsNullOrEmpty(language))
            {
                return null;
            }

            language = language.ToLowerInvariant();

            var rec = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(x => x.Culture.Name.ToLowerInvariant().StartsWith(language));

            if (rec != null)
            {
                return rec.Culture;
            }

            var languageParts = language.Split('-');
            if (languageParts.Length <= 1)
            {
                return null;
            }

            var newLanguage = string.Join("-", languageParts.Take(languageParts.Length - 1));
            return FindCulture(newLanguage);
        }

        /// <summary>
        /// Base disposal runs first, then the engine is torn down on the dispatcher, and only then
        /// is the dispatcher disposed, because StopAll still needs it.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            StopAll();

            lock (_SpeechRecognitionEngineLock)
            {
                (_dispatcher as IDisposable)?.Dispose();
            }
        }
    }
}
