/*
 * Declares the RPC-exposed screen reader contract, registered under the name "screenReader". It
 * covers settings for highlighting, speech, focus tracking and keyboard input, plus current and
 * focused element state with change events. It also covers keyboard shortcuts, addon management,
 * element search, selection and speech, and tree navigation. Addons plug into search and speech
 * through their conditions and request events, and this interface offers the operations they can
 * call back into, such as condition checks and condition-based searches. Start, Stop and Shutdown
 * control its run state, and Shutdown is the one member marked IsShutdown.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.ScreenReader.Addons;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Highlight;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.ScreenReader.Utility;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
using System.Threading.Tasks;


namespace GarmeVan.ScreenReader
{
    [RPC( "screenReader" ) ]
    public interface IScreenReader : ILogGenerator
    {
        /// <summary>
        /// There are five highlighter configurations: the current and focus highlighters each have
        /// a WhenFocused or WhenCurrent variant, plus one for text ranges, matching the highlighter
        /// values of WindowType.
        /// </summary>
        [RPC()]
        HighlighterConfig CurrentHighlighterConfig { get; set; }
        [RPC()]
        HighlighterConfig CurrentHighlighterConfigWhenFocused { get; set; }
        [RPC()]
        HighlighterConfig FocusHighlighterConfig { get; set; }
        [RPC()]
        HighlighterConfig FocusHighlighterConfigWhenCurrent { get; set; }
        [RPC()]
        HighlighterConfig TextRangeHighlighterConfig { get; set; }
        [RPC()]
        bool PlaySoundInsteadOfPause { get; set; }
        [RPC()]
        bool UseDetailedAutomationElements { get; set; }
        [RPC()]
        SpeakSpeed SpeakSpeed { get; set; }
        [RPC()]
        bool AllowSpeech { get; set; }
        [RPC()]
        bool AutoMoveSystemFocus { get; set; }
        /// <summary>
        /// CurrentElement is settable and non-null, while FocusedElement is read-only and may be
        /// null; each has its own change event below.
        /// </summary>
        [RPC()]
        UIAutomationElement CurrentElement { get; set; }
        [RPC()]
        UIAutomationElement? FocusedElement { get; }
        [RPC()]
        bool ReportFocusedElementPropertyChanges { get; set; }
        [RPC()]
        bool AllowSelectElementOnClick { get; set; }
        [RPC()]
        bool AllowSpeakPressedKeys { get; set; }
        [RPC()]
        float ReSpeakWaitTimeInSeconds { get; set; }
        [RPC()]
        bool AllowAutoReadMode { get; set; }
        [RPC()]
        bool AllowFocusDetection { get; set; }
        [RPC()]
        bool AutoJumpToSpeakableOnFocusChange { get; set; }
        [RPC()]
        System.Globalization.CultureInfo ForceCultureOverride { get; set; }
        [RPC()]
        float MaxAutoReadPauseInSeconds { get; set; }
        /// <summary>
        /// ScreenReaderKey pairs with the needsScreenReaderKey flag of CreateKeyboardShortcut.
        /// </summary>
        [RPC()]
        VirtualKey ScreenReaderKey { get; set; }
        [RPC()]
        System.Speech.Synthesis.VoiceGender VoiceGenderPreference { get; set; }

        /// <summary>
        /// Shortcuts are built from a params list of virtual keys and returned as IShortcut
        /// instances; removal reports success as a bool.
        /// </summary>
        [RPC()]
        IShortcut CreateKeyboardShortcut( bool needsScreenReaderKey, bool eatAllKeys, params VirtualKey[] keys );
        [RPC()]
        bool RemoveKeyboardShortcut( IShortcut shortcut );
        [RPC()]
        IShortcut[] KeyboardShortcuts { get; }

        /// <summary>
        /// AdditionalConfigValues is an arbitrary JSON object for settings outside the typed
        /// properties.
        /// </summary>
        [RPC()]
        JObject AdditionalConfigValues { get; set; }

        [RPC()]
        event ScreenReaderElementEventHandler CurrentElementChanged;
        [RPC()]
        event ScreenReaderElementEventHandler FocusedElementChanged;
        /// <summary>
        /// TranslationRequested uses the async-args pattern: the handler answers with Respond or
        /// Reject on the args instead of returning a string.
        /// </summary>
        [RPC()]
        event AsyncTranslationRequestEvent TranslationRequested;
        [RPC()]
        event WindowHandleChangedEventHandler WindowHandleChanged;
        [RPC()]
        event SpeechStartedEvent SpeechStarted;
        [RPC()]
        bool IsSpeaking { get; }
        /// <summary>
        /// Addons can be created by name with a default priority of 0, found by name with a
        /// nullable result, or loaded from an assembly file, which returns an array.
        /// </summary>
        [RPC()]
        IAddon[] Addons { get; }
        [RPC()]
        IAddon CreateAddon(string name, int priority = 0);
        [RPC()]
        bool RemoveAddon(IAddon addon);
        [RPC()]
        IAddon? FindAddon(string name);
        [RPC()]
        IAddon[] LoadAddonsFromAssembly(string filePath);
        /// <summary>
        /// Returns an array of addons for one element and honours a cancellation token.
        /// </summary>
        [RPC()]
        Task<IAddon[]> FindResponsibleAddonsAsync( UIAutomationElement element, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        void Start();
        [RPC()]
        void Stop();
        [RPC( IsShutdown = true )]
        void Shutdown();
        /// <summary>
        /// SelectElementAsync takes no start element, while FindNextElementAsync takes an explicit
        /// one; both default searchTarget to "default", the same key used by addon find-element
        /// conditions.
        /// </summary>
        [RPC()]
        Task<UIAutomationElement?> SelectElementAsync( SearchDirection direction, string searchTarget = "default", System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task<UIAutomationElement?> SelectElementFromPointAsync( System.Drawing.Point point, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task<UIAutomationElement?> FindNextElementAsync( SearchDirection direction, UIAutomationElement startElement, string searchTarget = "default", System.Threading.CancellationToken cancellationToken = default );
        /// <summary>
        /// The condition-based variants take a Condition, for example one built through
        /// ConditionFactory, plus either a direction with a start element or a root with a
        /// TreeScope; FindElementsByConditionAsync may return null rather than an array.
        /// </summary>
        [RPC()]
        Task<UIAutomationElement?> FindNextElementByConditionAsync( Condition condition, SearchDirection direction, UIAutomationElement startElement, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task<UIAutomationElement[]?> FindElementsByConditionAsync( Condition condition, UIAutomationElement root, UIAutomation.Enums.TreeScope treeScope, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task<UIAutomationElement?> FindElementByConditionAsync( Condition condition, UIAutomationElement root, UIAutomation.Enums.TreeScope treeScope, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task<UIAutomationElement?> FindSpeakableElementAsync( UIAutomationElement element, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task<bool> CheckElementAsync( Condition condition, UIAutomationElement element, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task<bool> CheckElementIsSearchTargetAsync( UIAutomationElement element, string searchTarget, System.Threading.CancellationToken cancellationToken = default );
        /// <summary>
        /// SpeakAsync takes prepared SpeakCommand arrays with base settings, while
        /// SpeakElementAsync takes an element with SpeakSettings; StopSpeech and IsSpeaking are
        /// synchronous.
        /// </summary>
        [RPC()]
        Task SpeakAsync( SpeakCommand[] commands, BaseSpeakSettings? settings = null, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        Task SpeakElementAsync( UIAutomationElement element, SpeakSettings? settings = null, System.Threading.CancellationToken cancellationToken = default );
        [RPC()]
        void StopSpeech();


        [RPC()]
        System.Globalization.CultureInfo DefaultCulture { get; set; }
        [RPC( UseCache = true )]
        IConditionFactory ConditionFactory { get; }
        /// <summary>
        /// NeededProperties and NeededPatterns are read-only here, unlike the settable per-addon
        /// lists on IAddon.
        /// </summary>
        [RPC()]
        PropertyIds[] NeededProperties { get; }
        [RPC()]
        PatternIds[] NeededPatterns { get; }
        [RPC()]
        TextReplacement[] TextReplacements { get; set; }
        [RPC()]
        void ClearCachedStringTableStrings();
        [RPC()]
        void OpenDebugWindow( bool shutdownWhenClosed = false );
        [RPC()]
        Task InvokeCurrentElementAsync();
        /// <summary>
        /// The handler receives the element and a flag telling whether the invoke was already
        /// handled internally.
        /// </summary>
        [RPC()]
        event ScreenReaderElementInvokedEventHandler CurrentElementInvoked;

        #region Tree navigation
        /// <summary>
        /// Each tree navigation helper returns a nullable element and, unlike the search methods,
        /// takes no cancellation token.
        /// </summary>
        [RPC()]
        Task<UIAutomationElement?> GetParentAsync( UIAutomationElement element );
        [RPC()]
        Task<UIAutomationElement?> GetNextSiblingAsync( UIAutomationElement element );
        [RPC()]
        Task<UIAutomationElement?> GetPreviousSiblingAsync( UIAutomationElement element );
        [RPC()]
        Task<UIAutomationElement?> GetFirstChildAsync( UIAutomationElement element );
        [RPC()]
        Task<UIAutomationElement?> GetLastChildAsync( UIAutomationElement element );
        [RPC()]
        Task<UIAutomationElement?> GetRootAsync( UIAutomationElement element );
        #endregion
    }
}
