/*
 * Declares a named set of phrases with an optional language restriction. It is exposed over
 * JSON-RPC as a disposable, lifetime-aware instance that raises SpeechRecognized.
 */
using JsonRPC;
using System;

namespace GarmeVan.Modules.Contracts.SpeechRecognizer
{
    [RPC("garmeVan.speechRecognizer.pattern")]
    public interface ISpeechRecognitionPattern : IRPCLifeTimeAwareInstance, IDisposable
    {
        [RPC(CacheType = CacheType.Constant)]
        string Name { get; }

        [RPC(CacheType = CacheType.Constant)]
        string LanguageRestriction { get; }

        [RPC(CacheType = CacheType.Constant)]
        string[] Phrases { get; }

        [RPC]
        bool IsForLanguage(string language);

        [RPC]
        event SpeechRecognizedEventHandler SpeechRecognized;
    }
}
