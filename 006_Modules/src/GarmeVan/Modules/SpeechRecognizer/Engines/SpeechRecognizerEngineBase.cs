/*
 * Holds the listening and language state shared by recognizer engines and turns changes to that
 * state into calls on the abstract Ensure, StartListening and StopListening. Both properties are
 * guarded by one lock. Setting IsListening to true first makes sure an engine exists and then
 * starts it. A language change rebuilds an existing engine on a background task. Subclasses report
 * results and log entries through the protected Trigger methods, which raise the public events.
 */
using System;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Modules.Contracts.SpeechRecognizer;

namespace GarmeVan.Modules.SpeechRecognizer.Engines
{
    public abstract class SpeechRecognizerEngineBase
    {
        private SpeechRecognizerBase _speechRecognizerBase;

        private readonly object _lock = new object();

        protected bool isListening;
        protected string language;

        /// <summary>
        /// In SimpleShared, AlreadyCreated means rebuild only if an engine exists, and
        /// NotYetCreated means build only if none exists.
        /// </summary>
        protected enum CreateEngineWhen
        {
            AlreadyCreated,
            NotYetCreated,
        }

        protected abstract void Ensure(CreateEngineWhen mode);
        protected abstract void StartListening();
        protected abstract void StopListening();

        public event SpeechRecognizedEventHandler SpeechRecognized;
        public event SpeechRecognizerSystemIsListeningChangedEventHandler IsListeningChanged;
        public event LogGeneratedEventHandler LogGenerated;

        public SpeechRecognizerBase SpeechRecognizer
        {
            get { return _speechRecognizerBase; }
            // Can be assigned only while unset; any assignment after a non-null value throws, so
            // the owning recognizer stays fixed once it is wired.
            set
            {
                if (_speechRecognizerBase != null)
                {
                    throw new InvalidOperationException("SpeechRecognizerBase is already set.");
                }

                _speechRecognizerBase = value;
            }
        }

        public string Language
        {
            get
            {
                lock (_lock)
                {
                    return language;
                }
            }

            set
            {
                lock (_lock)
                {
                    // The comparison ignores case, so setting "en-US" after "EN-us" changes
                    // nothing and triggers no rebuild.
                    if (value.ToLowerInvariant() != language?.ToLowerInvariant())
                    {
                        language = value;
                        // The rebuild runs on the thread pool and the setter returns without
                        // waiting for it; it only affects an engine that already exists.
                        var __ = EnsureInBackground(CreateEngineWhen.AlreadyCreated);
                    }
                }
            }
        }

        public bool IsListening
        {
            get
            {
                lock (_lock)
                {
                    return isListening;
                }
            }
            set
            {
                lock (_lock)
                {
                    if (value == isListening)
                    {
                        return;
                    }

                    // Stored before Ensure so that an engine created during this call sees the new
                    // state.
                    isListening = value;

                    if (value)
                    {
                        Ensure(CreateEngineWhen.NotYetCreated);

                        StartListening();
                    }
                    else
                    {
                        StopListening();
                    }
                }

                // Raised outside the lock, and only on an actual change, because equal values
                // return early.
                IsListeningChanged?.Invoke(value);
            }
        }

        public Task StartListenAsync()
        {
            // Runs the blocking setter on the thread pool so callers can await it instead of
            // blocking.
            return Task.Run(() => IsListening = true);
        }

        public Task StopListenAsync()
        {
            return Task.Run(() => IsListening = false);
        }

        private Task EnsureInBackground(CreateEngineWhen mode)
        {
            return Task.Run(() => Ensure(mode));
        }

        protected void TriggerLogGenerated(LogEntry logEntry)
        {
            LogGenerated?.Invoke(logEntry);
        }

        protected void TriggerSpeechRecognized(SpeechRecognizedEventArg arg)
        {
            SpeechRecognized?.Invoke(arg);
        }

        /// <summary>
        /// Synchronously rebuilds the engine with the current language, but only if an engine
        /// already exists.
        /// </summary>
        public void ReportEngineRecreationNeeded()
        {
            Ensure(CreateEngineWhen.AlreadyCreated);
        }

        public virtual void Dispose()
        {
        }
    }
}
