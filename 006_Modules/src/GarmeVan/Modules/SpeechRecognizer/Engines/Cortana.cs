/*
 * Runs Windows speech recognition as one speech engine and turns its recognized text into speech
 * events, matched against the loaded phrase patterns where possible. Every recognizer call goes
 * through a shared window dispatcher, and the synchronous overrides block until the task returned
 * by that dispatcher completes. Ensure tries to open the microphone, releases any current
 * recognizer, picks a supported language and builds and compiles a new recognizer. It then resumes
 * listening if isListening is set. Recognition results arrive on ResultGenerated, and Dispose
 * stops the engine before disposing the dispatcher.
 */
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Modules.Contracts.SpeechRecognizer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Common.Module.Dispatchers;
using Windows.Globalization;
using Windows.Media.Capture;
using Windows.Media.SpeechRecognition;

namespace GarmeVan.Modules.SpeechRecognizer.Engines
{
    public partial class Cortana : SpeechRecognizerEngineBase
    {
        /// <summary>
        /// Null until Ensure builds a recognizer, or when no supported language was found or
        /// creation failed; the listening methods return early while it is null.
        /// </summary>
        private global::Windows.Media.SpeechRecognition.SpeechRecognizer cortanaRecognizer;
        /// <summary>
        /// Held both while scanning SpeechRecognizer.LoadedPatterns and while disposing the
        /// dispatcher.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Obtained by the key nameof(Cortana); creating, starting, cancelling and releasing the
        /// recognizer all run through this dispatcher.
        /// </summary>
        private readonly ISharedDispatcher dispatcher = SharedDispatchers.GetSharedWindowDispatcher(nameof(Cortana));


        /// <summary>
        /// Initializes an audio-only MediaCapture and disposes it straight away; a failure is only
        /// logged, so Ensure still goes on to build the recognizer.
        /// </summary>
        private async Task TryEnableCortanaEngine()
        {
            try
            {
                using var mediaCapture = new MediaCapture();
                var settings = new MediaCaptureInitializationSettings();
                settings.StreamingCaptureMode = StreamingCaptureMode.Audio;
                await mediaCapture.InitializeAsync(settings);
            }
            catch (Exception ex)
            {
                TriggerLogGenerated(LogEntry.Error($"Error while trying to pre-enable cortana engine. {ex}", nameof(Cortana)));
            }
        }

        protected override void Ensure(CreateEngineWhen mode)
        {
            dispatcher.Invoke(async () =>
            {
                // Skips rebuilding when mode is AlreadyCreated but nothing exists yet, or
                // NotYetCreated but a recognizer already exists; for example, NotYetCreated with a
                // null recognizer continues and builds one.
                if ((mode == CreateEngineWhen.AlreadyCreated && cortanaRecognizer == null) || (cortanaRecognizer != null && mode == CreateEngineWhen.NotYetCreated)) return;

                await TryEnableCortanaEngine();

                // Awaited before a new instance is assigned, so the old recognizer is handled
                // before the field is replaced.
                await ReleaseCortanaEngine();

                var realLanguage = LanguageCodeToBCP47(language);

                if (realLanguage is null)
                {
                    TriggerLogGenerated(LogEntry.Error($"No language pack installed for {language} found. Please install it via {{Windows Key}} + I -> Time and Language -> Speech -> Install language packs or restart your machine.", nameof(Cortana)));
                    return;
                }

                try
                {
                    cortanaRecognizer = new global::Windows.Media.SpeechRecognition.SpeechRecognizer(realLanguage);

                    var session = cortanaRecognizer.ContinuousRecognitionSession;
                    session.ResultGenerated += CortanaRecognizer_ResultGenerated;

                    var topicConstraint = new SpeechRecognitionTopicConstraint(SpeechRecognitionScenario.Dictation, "Picture");
                    // The constraints must be compiled before the continuous session is started
                    // below.
                    cortanaRecognizer.Constraints.Add(topicConstraint);

                    SpeechRecognitionCompilationResult result = await cortanaRecognizer.CompileConstraintsAsync();

                    // Start listening after compilation, if still listening
                    if (isListening)
                    {
                        await StartCortanaListening();
                    }
                }
                catch (Exception ex)
                {
                    TriggerLogGenerated(LogEntry.Error($"Error while creating cortana speech recognizer engine. {ex}", nameof(Cortana)));
                }
            }).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Blocks the caller until ReleaseCortanaEngine has run on the dispatcher.
        /// </summary>
        private void StopCortanaEngine()
        {
            dispatcher.Invoke(ReleaseCortanaEngine).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Any exception from starting the session is logged instead of reaching the caller.
        /// </summary>
        private async Task StartCortanaListening()
        {
            try
            {
                if (cortanaRecognizer is null) return;

                await cortanaRecognizer.ContinuousRecognitionSession.StartAsync();
            }
            catch (Exception ex)
            {
                TriggerLogGenerated(LogEntry.Error($"Error while starting cortana listening. {ex}", nameof(Cortana)));
            }
        }

        protected override void StartListening()
        {
            dispatcher.Invoke(StartCortanaListening).GetAwaiter().GetResult();
        }

        private async Task StopCortanaListening()
        {
            try
            {
                if (cortanaRecognizer is not null)
                {
                    await cortanaRecognizer.ContinuousRecognitionSession.CancelAsync();
                }
            }
            catch { }
        }

        protected override void StopListening()
        {
            dispatcher.Invoke(StopCortanaListening).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Null and Rejected results are dropped; an unmatched result is still raised, with a null
        /// pattern and null phrase index.
        /// </summary>
        private void CortanaRecognizer_ResultGenerated(SpeechContinuousRecognitionSession sender, 
            SpeechContinuousRecognitionResultGeneratedEventArgs args)
        {
            if (args.Result is null) return;
            if (args.Result.Confidence == SpeechRecognitionConfidence.Rejected) return;

            var usedPatternWithPhraseIndex = LookUpPhrase(args.Result);

            var eventArg = new SpeechRecognizedEventArg
            {
                UsedPattern = usedPatternWithPhraseIndex.Key,
                UsedPatternPhraseIndex = usedPatternWithPhraseIndex.Value,
                Text = args.Result.Text,
            };

            TriggerSpeechRecognized(eventArg);
        }

        /// <summary>
        /// Returns the first pattern and phrase index whose phrase equals the whole text, compared
        /// ordinally and ignoring case, or a pair of nulls.
        /// </summary>
        private KeyValuePair<ISpeechRecognitionPattern, int?> LookUpPhrase(SpeechRecognitionResult recognitionResult)
        {
            lock (lockObj)
            {
                foreach (var pattern in SpeechRecognizer.LoadedPatterns)
                {
                    for (int i = 0; i < pattern.Phrases.Length; i++)
                    {
                        var phrase = pattern.Phrases[i];

                        if (phrase.Equals(recognitionResult.Text, StringComparison.OrdinalIgnoreCase))
                        {
                            return new KeyValuePair<ISpeechRecognitionPattern, int?>(pattern, i);
                        }
                    }
                }
            }

            return new KeyValuePair<ISpeechRecognitionPattern, int?>(null, null);
        }

        /// <summary>
        /// Lowercases the code, returns the first supported grammar language whose tag starts with
        /// it, and otherwise retries without the last hyphen segment; for example "de-AT" becomes
        /// "de-at", and with no match it becomes "de". Returns null for a null or empty code, or
        /// once a single segment has no match.
        /// </summary>
        private Language LanguageCodeToBCP47(string language)
        {
            if (string.IsNullOrEmpty(language)) return null;
            language = language.ToLowerInvariant();

            var firstOrDefault = global::Windows.Media.SpeechRecognition.SpeechRecognizer.SupportedGrammarLanguages
                .FirstOrDefault(a => a.LanguageTag.ToLowerInvariant().StartsWith(language));

            if (firstOrDefault != null) 
                return firstOrDefault;

            // Not found, try by reducing the country code e.g. "en-US" => "en": 
            var splittedLanguage = language.Split('-');
            if (splittedLanguage.Length <= 1) return null;

            var toTry = string.Join("-", splittedLanguage.Take(splittedLanguage.Length - 1));
            return LanguageCodeToBCP47(toTry);
        }


        public override void Dispose()
        {
            base.Dispose();

            // This must run before the dispatcher is disposed, because the stop is carried out on
            // that dispatcher.
            StopCortanaEngine();

            lock (lockObj)
            {
                dispatcher?.Dispose();
            }
        }
    }
}
