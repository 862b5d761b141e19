/*
 * Wraps a speech engine and keeps the list of patterns it should use. Each AddPattern or
 * RemovePattern call changes the list under a lock and tells the engine it must be recreated.
 * Recognition results from the engine are sent out in a fixed order: first the general
 * SpeechRecognized event, then either the matched pattern's own event or
 * SpeechWithoutPatternRecognized. Language and IsListening pass straight through to the engine,
 * and log entries from the engine are forwarded through LogGenerated.
 */
using JsonRPC;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.SpeechRecognizer;
using GarmeVan.Modules.SpeechRecognizer.Engines;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GarmeVan.Modules.SpeechRecognizer
{
    public abstract class SpeechRecognizerBase : IDisposable, ISpeechRecognizer, ILogGenerator
    {        
        private readonly SpeechRecognizerEngineBase _engine;
        private SpeechRecognizedEventHandler _speechRecognized;
        private SpeechRecognizedEventHandler _speechWithoutPatternRecognized;
        private SpeechRecognizerSystemIsListeningChangedEventHandler _isListeningChanged;
        private readonly List<ISpeechRecognitionPattern> _patterns = new List<ISpeechRecognitionPattern>();

        private LogGeneratedEventHandler _logGenerated;

        /// <summary>
        /// Locks _patterns together with the engine recreation reports and Dispose, so a pattern
        /// change and disposal cannot interleave.
        /// </summary>
        private readonly object _engineSync = new object();

        

        protected SpeechRecognizerBase(SpeechRecognizerEngineBase engine)
        {
            // The engine gets a reference back to this recognizer before its events are hooked up.
            engine.SpeechRecognizer = this;
            this._engine = engine;
            _engine.SpeechRecognized += OnSpeechRecognized;
            // _logGenerated is read only when an entry arrives, so handlers added after
            // construction still receive engine log entries.
            _engine.LogGenerated += _ => _logGenerated?.Invoke(_);
            _engine.IsListeningChanged += OnIsListeningChanged;
        }

        /// <summary>
        /// An Engine value that none of the branches match falls back to Simple, just like an
        /// explicit Simple.
        /// </summary>
        internal static SpeechRecognizerEngineBase CreateEngine(GarmeVanConfig config)
        {
            if (config.SpeechRecognizer.Engine == SpeechRecognizerEngine.Simple)
            {
                return new Simple();
            }
            if (config.SpeechRecognizer.Engine == SpeechRecognizerEngine.SimpleShared)
            {
                return new SimpleShared();
            }
            if (config.SpeechRecognizer.Engine == SpeechRecognizerEngine.Cortana)
            {
                return new Cortana();
            }
            return new Simple();
        }

        public event SpeechRecognizedEventHandler SpeechRecognized
        {
            add { _speechRecognized = (SpeechRecognizedEventHandler)Delegate.Combine(_speechRecognized, value); }
            remove { _speechRecognized = (SpeechRecognizedEventHandler)Delegate.Remove(_speechRecognized, value); }
        }

        public event SpeechRecognizedEventHandler SpeechWithoutPatternRecognized
        {
            add { _speechWithoutPatternRecognized = (SpeechRecognizedEventHandler)Delegate.Combine(_speechWithoutPatternRecognized, value); }
            remove { _speechWithoutPatternRecognized = (SpeechRecognizedEventHandler)Delegate.Remove(_speechWithoutPatternRecognized, value); }
        }

        public event SpeechRecognizerSystemIsListeningChangedEventHandler IsListeningChanged
        {
            add { _isListeningChanged = (SpeechRecognizerSystemIsListeningChangedEventHandler)Delegate.Combine(_isListeningChanged, value); }
            remove { _isListeningChanged = (SpeechRecognizerSystemIsListeningChangedEventHandler)Delegate.Remove(_isListeningChanged, value); }
        }

        private void OnIsListeningChanged(bool isListening)
        {
            _isListeningChanged?.Invoke(isListening);
        }


        private void OnSpeechRecognized(SpeechRecognizedEventArg e)
        {
            _logGenerated?.Invoke(LogEntry.Verbose("Speech recognized: " + e.Text, nameof(SpeechRecognizerBase)));

            _speechRecognized?.Invoke(e);
            // The pattern's own event is raised only for SpeechRecognitionPattern, whose
            // RaiseSpeechRecognized is internal. A null UsedPattern, or any other
            // ISpeechRecognitionPattern implementation, goes to SpeechWithoutPatternRecognized
            // instead.
            if (e.UsedPattern is SpeechRecognitionPattern pattern)
            {
                pattern.RaiseSpeechRecognized(e);
            }
            else
            {
                _speechWithoutPatternRecognized?.Invoke(e);
            }
        }

        public string Language
        {
            get => _engine.Language;
            set => _engine.Language = value;
        }

        public bool IsListening
        {
            get => _engine.IsListening;
            set => _engine.IsListening = value;
        }

        /// <summary>
        /// This only builds the pattern. It is not registered until it is passed to AddPattern,
        /// which AddNewPattern does in one step.
        /// </summary>
        public ISpeechRecognitionPattern CreatePattern(string name, string[] phrases, string languageRestriction = null)
        {
            return new SpeechRecognitionPattern(name, phrases, languageRestriction);
        }

        public ISpeechRecognitionPattern AddNewPattern(string name, string[] phrases, string languageRestriction = null)
        {
            var pattern = CreatePattern(name, phrases, languageRestriction);
            AddPattern(pattern);
            return pattern;
        }

        public void AddPattern(ISpeechRecognitionPattern pattern)
        {
            lock (_engineSync)
            {
                // The list does not reject duplicates, so adding the same pattern twice stores it
                // twice.
                _patterns.Add(pattern);
                _engine.ReportEngineRecreationNeeded();
            }
        }

        public void RemovePattern(ISpeechRecognitionPattern pattern)
        {
            lock (_engineSync)
            {
                // List.Remove takes out only the first occurrence. When the pattern is not in the
                // list it returns false, so no recreation is requested.
                if (_patterns.Remove(pattern))
                {
                    _engine.ReportEngineRecreationNeeded();
                }
            }
        }

        public ISpeechRecognitionPattern[] LoadedPatterns
        {
            get
            {
                lock (_engineSync)
                {
                    // Returns a copy, so callers can iterate over it without holding the lock
                    // while patterns change.
                    return _patterns.ToArray();
                }
            }
        }

        public Task StartListenAsync()
        {
            // The IsListening setter runs on the thread pool, and the task completes once the
            // engine's setter returns.
            return Task.Run(() => IsListening = true);
        }

        public Task StopListenAsync()
        {
            return Task.Run(() => IsListening = false);
        }

        public void Dispose()
        {
            lock (_engineSync)
            {
                // Disposing under the same lock stops it from overlapping a pattern add or remove
                // that is reporting to the engine.
                _engine.Dispose();
            }
        }
        public event LogGeneratedEventHandler LogGenerated
        {
            // This event locks on this instance when a handler is added or removed; the other
            // three events take no lock.
            add { lock (this) { _logGenerated = (LogGeneratedEventHandler)Delegate.Combine(_logGenerated, value); } }
            remove { lock (this) { _logGenerated = (LogGeneratedEventHandler)Delegate.Remove(_logGenerated, value); } }
        }
    }
}
