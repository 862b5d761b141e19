/*
 * Holds a named set of phrases, with an optional language restriction, that a recognizer matches
 * speech against. The pattern has its own SpeechRecognized event, which only the recognizer
 * raises, through RaiseSpeechRecognized.
 */
using JsonRPC;
using GarmeVan.Modules.Contracts.SpeechRecognizer;
using System;

namespace GarmeVan.Modules.SpeechRecognizer
{
    public class SpeechRecognitionPattern : RPCLifeTimeAwareInstance, ISpeechRecognitionPattern
    {
        private readonly string _name;
        private readonly string _languageRestriction;
        private readonly string[] _phrases;
        private SpeechRecognizedEventHandler _speechRecognized;

        public SpeechRecognitionPattern(string name, string[] phrases, string languageRestriction = null)
        {
            _name = name;
            _phrases = phrases;
            _languageRestriction = languageRestriction;
        }

        public string Name => _name;
        public string LanguageRestriction => _languageRestriction;
        public string[] Phrases => _phrases;

        public event SpeechRecognizedEventHandler SpeechRecognized
        {
            // Delegate.Combine and Remove build a new multicast delegate each time, so a copy
            // taken earlier keeps its own list of handlers.
            add { _speechRecognized = (SpeechRecognizedEventHandler)Delegate.Combine(_speechRecognized, value); }
            remove { _speechRecognized = (SpeechRecognizedEventHandler)Delegate.Remove(_speechRecognized, value); }
        }

        /// <summary>
        /// An empty or null restriction matches every language. Otherwise the match is a prefix
        /// test that ignores case, so restriction "en" matches "en-US" and "EN", but not "de-DE".
        /// </summary>
        public bool IsForLanguage(string language)
        {
            if (string.IsNullOrEmpty(LanguageRestriction))
                return true;
            return language.ToLowerInvariant().StartsWith(LanguageRestriction.ToLowerInvariant());
        }

        internal void RaiseSpeechRecognized(SpeechRecognizedEventArg e)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the invoke cannot leave a null delegate to call.
            var ev = _speechRecognized;
            ev?.Invoke(e);
        }
    }
}
