// Stand-in for the WinRT speech, media-capture and language types (Windows SDK contracts, not served): the
// members GarmeVan's speech recognizer calls. The Windows speech platform is a host and is not rebuilt: no
// speech language packs are installed here (SupportedGrammarLanguages is empty unless a caller adds one), and a
// recognizer session produces results only when the host raises them.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Globalization
{
    public class Language
    {
        public Language(string languageTag) => LanguageTag = languageTag;

        public string LanguageTag { get; }
    }
}

namespace Windows.Media.Capture
{
    public enum StreamingCaptureMode
    {
        AudioAndVideo = 0,
        Audio = 1,
        Video = 2,
    }

    public class MediaCaptureInitializationSettings
    {
        public StreamingCaptureMode StreamingCaptureMode { get; set; }
    }

    public class MediaCapture : IDisposable
    {
        public Task InitializeAsync(MediaCaptureInitializationSettings settings) => Task.CompletedTask;

        public void Dispose()
        {
        }
    }
}

namespace Windows.Media.SpeechRecognition
{
    using Windows.Globalization;

    public enum SpeechRecognitionConfidence
    {
        High = 0,
        Medium = 1,
        Low = 2,
        Rejected = 3,
    }

    public enum SpeechRecognitionScenario
    {
        WebSearch = 0,
        Dictation = 1,
        FormFilling = 2,
    }

    public enum SpeechRecognitionResultStatus
    {
        Success = 0,
    }

    public interface ISpeechRecognitionConstraint
    {
    }

    public class SpeechRecognitionTopicConstraint : ISpeechRecognitionConstraint
    {
        public SpeechRecognitionTopicConstraint(SpeechRecognitionScenario scenario, string topicHint)
        {
            Scenario = scenario;
            TopicHint = topicHint;
        }

        public SpeechRecognitionScenario Scenario { get; }

        public string TopicHint { get; }
    }

    public class SpeechRecognitionCompilationResult
    {
        public SpeechRecognitionResultStatus Status { get; internal set; }
    }

    public class SpeechRecognitionResult
    {
        public string Text { get; set; }

        public SpeechRecognitionConfidence Confidence { get; set; }
    }

    public class SpeechContinuousRecognitionResultGeneratedEventArgs
    {
        public SpeechRecognitionResult Result { get; set; }
    }

    public class SpeechContinuousRecognitionSession
    {
        public event Action<SpeechContinuousRecognitionSession, SpeechContinuousRecognitionResultGeneratedEventArgs> ResultGenerated;

        public bool IsRunning { get; private set; }

        public Task StartAsync()
        {
            IsRunning = true;
            return Task.CompletedTask;
        }

        public Task CancelAsync()
        {
            IsRunning = false;
            return Task.CompletedTask;
        }

    }

    public class SpeechRecognizer : IDisposable
    {
        /// <summary>The speech language packs installed on the host (none here).</summary>
        public static IList<Language> SupportedGrammarLanguages { get; } = new List<Language>();

        public SpeechRecognizer(Language language) => CurrentLanguage = language;

        public Language CurrentLanguage { get; }

        public IList<ISpeechRecognitionConstraint> Constraints { get; } = new List<ISpeechRecognitionConstraint>();

        public SpeechContinuousRecognitionSession ContinuousRecognitionSession { get; } = new SpeechContinuousRecognitionSession();

        public Task<SpeechRecognitionCompilationResult> CompileConstraintsAsync() =>
            Task.FromResult(new SpeechRecognitionCompilationResult { Status = SpeechRecognitionResultStatus.Success });

        public void Dispose()
        {
        }
    }
}
