/*
 * Hosts a screen reader that follows UI Automation focus, lets registered addons decide what to
 * speak and how to search the element tree, and draws highlight frames around elements. The
 * constructor wires speech, focus and string-table events and loads addons and text replacements,
 * but no watching happens until Start. Start builds the tree walker and cache request, then the
 * focus detector, the input hooks and the highlighters, in that order. Stop and Dispose tear them
 * down again. Most mutable state is guarded by one shared lock. Searches and tree navigation run
 * on pool threads through Task.Run.
 */
using JsonRPC;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.ScreenReader.Addons;
using GarmeVan.ScreenReader.Addons.BuildIn;
using GarmeVan.ScreenReader.Debug;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Highlight;
using GarmeVan.ScreenReader.LowLevelHooks;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.ScreenReader.Utility;
using GarmeVan.UIAutomation;
using GarmeVan.UIAutomation.Conditions;
using GarmeVan.UIAutomation.Enums;
using GarmeVan.UIAutomation.Search;
using GarmeVan.UIAutomation.TreeWalker;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.ScreenReader;

/// <summary>
/// The single _addonsLock guards far more than the addon list: highlighters, the debug window
/// thread, shortcuts, the cache request, the tree walker choice and several settings all take it,
/// so code that adds state here should reuse it rather than add a second lock.
/// </summary>
public sealed class ScreenReader : IScreenReader, ILogGenerator, IDisposable
{
    /// <summary>
    /// Holds both addons created through CreateAddon and addons loaded from assemblies; names are
    /// only checked for uniqueness in CreateAddon.
    /// </summary>
    private List<Addon> _addons = new List<Addon>();
    private readonly object _addonsLock = new object();
    /// <summary>
    /// Key-state table handed to ToUnicodeEx, indexed by virtual-key code; a byte with its high bit
    /// set (255 here) marks a key as down. Only the keyboard hook handlers write it.
    /// </summary>
    private readonly byte[] _keyboardStates = new byte[256];
    private readonly string _assetsDirectoryPath;
    private readonly TranslationCache _stringTable = new TranslationCache();
    /// <summary>
    /// Doubles as the running flag: it is non-null exactly between Start and Stop, and Start, Stop
    /// and the shortcut methods test it for that purpose.
    /// </summary>
    private FocusDetector? _focusDetector;
    private FormThread<DebugWindow>? _debugWindowThread;
    private ScreenReaderActivator? _screenReaderActivator;
    private NativeConditionFactory _factory;
    private UIAutomationCacheRequest? _elementCacheRequest;
    /// <summary>
    /// Stays null until Start or the UseDetailedAutomationElements setter assigns it, so the
    /// navigation helpers that read it depend on one of those having run.
    /// </summary>
    private UIAutomationTreeWalkerBase? _activeTreeWalker;
    private LowLevelMouseHookHandler _mouseHook = new LowLevelMouseHookHandler();
    private LowLevelKeyboardHookHandler _keyboardHook = new LowLevelKeyboardHookHandler();
    private KeyboardShortcuts _keyboardShortcuts = new KeyboardShortcuts();
    private bool _useDetailedAutomationElements;
    private ScreenReaderFocus _focus;
    internal readonly SynchronizationContext syncContext;
    internal readonly UIAutomation.UIAutomation uiAutomation;
    private ElementHighlighter? _currentHighlighter;
    private ElementHighlighter? _focusHighlighter;
    /// <summary>
    /// Third highlighter, which frames the text range currently being spoken rather than an
    /// element.
    /// </summary>
    private ElementHighlighter? _speakBoundsProvider;
    private SpeechManager? _textSpeechHandler;
    private bool _allowAutoReadMode;
    /// <summary>
    /// Default frame for the current element when it differs from the focused one; the constructor
    /// and setters never copy these configs, so callers share the instances.
    /// </summary>
    private HighlighterConfig _currentHighlighterConfig = new HighlighterConfig { Color = Color.OrangeRed, BorderColor = Color.Black, Margin = 4 };
    /// <summary>
    /// Disabled, so by default only the focus frame is drawn when the current and focused elements
    /// coincide.
    /// </summary>
    private HighlighterConfig _currentHighlighterConfigWhenFocused = new HighlighterConfig { Enabled = false };
    private HighlighterConfig _focusHighlighterConfig = new HighlighterConfig { Color = Color.DodgerBlue, BorderColor = Color.Transparent, Style = HighlighterStyle.Dashed };
    private HighlighterConfig _focusHighlighterConfigWhenCurrent = new HighlighterConfig { Color = Color.DodgerBlue };
    private HighlighterConfig _textRangeHighlighterConfig = new HighlighterConfig { Color = Color.Orange, BorderSize = 0, FadeDurationInSeconds = 0f };

    // ReSharper disable once IdentifierTypo
    public ScreenReader(SynchronizationContext? synchronizationContext = null, string assetsDirectoryPath = "./Assets/ScreenReader")
    {
        // Falls back to the constructing thread's context; Shutdown later posts Application.Exit
        // to it, and ScreenReaderFocus and FocusDetector receive the same context.
        this.syncContext = synchronizationContext ?? SynchronizationContext.Current;
        this._assetsDirectoryPath = assetsDirectoryPath;
        this.uiAutomation = UIAutomation.UIAutomation.Create();
        this._factory = new NativeConditionFactory(this.uiAutomation);
        this._mouseHook.InputReceived += this.OnMouseHookInputReceived;
        this._keyboardHook.InputReceived += this.OnKeyboardHookInputReceived;
        // Created before the string-table and focus handlers because TextReplacements, loaded at
        // the end of the constructor, forwards straight to this instance.
        this._textSpeechHandler = new SpeechManager(assetsDirectoryPath, this._stringTable, this);
        this._textSpeechHandler.SpeechStarted += this.OnSpeechStarted;
        this._textSpeechHandler.SpeechCompleted += this.OnSpeechCompleted;
        this._textSpeechHandler.SpeechUnitBoundsChanged += this.OnTextSpeechHandlerSpeechUnitBoundsChanged;
        this._stringTable.TranslationRequested += this.OnStringTableTranslationRequested;
        this._focus = new ScreenReaderFocus(this, this.syncContext);
        // ReSharper disable once ConvertClosureToMethodGroup
        this._focus.CurrentElementChanged += (x) => this.CurrentElementChanged?.Invoke(x);
        this._focus.CurrentElementHighlightChanged += this.OnFocusCurrentElementHighlightChanged;
        this._focus.FocusedElementChanged += this.OnFocusFocusedElementChanged;
        this._focus.FocusedElementHighlightChanged += this.OnFocusFocusedElementHighlightChanged;

        // Addons are loaded and activated during construction, before Start, so their needed
        // properties are already known when Start builds the cache request.
        this.RegisterBuiltInAddOn();
        this.LoadTextReplacementFile();
    }

    private void RegisterBuiltInAddOn()
    {
        // The built-in addons come from this assembly and are registered first, so they stay in
        // the list even when the addon folder is missing.
        this.RegisterDefaultAddon();

        // Only files in this folder that match the "*.sk8sra.dll" suffix are loaded; a missing
        // folder simply leaves the built-in addons.
        string addOnsPath = Path.Combine(this._assetsDirectoryPath, "ScreenReaderAddons");
        if (!Directory.Exists(addOnsPath))
            return;

        foreach (string file in Directory.EnumerateFiles(addOnsPath, "*.sk8sra.dll"))
        {
            this.LoadAddonsFromAssembly(file);
        }
    }

    /// <summary>
    /// Creates new addon and adds it to the screen readers list of registered add ons.
    /// </summary>
    /// <param name="name">Name of this addon. May not already exist in the screen readers add on list.</param>
    /// <param name="priority">Optional priority value of the created addon. Higher value means higher priority.</param>
    /// <returns>The created addon instance</returns>
    // ReSharper disable once ConvertClosureToMethodGroup
    public IAddon CreateAddon(string name, int priority = 0)
    {
        lock (this._addonsLock)
        {
            // Duplicate names are rejected here, but assembly-loaded addons go through
            // RegisterAddons, which does not check names.
            if (this._addons.Any(x => x.Name == name))
                throw new InvalidOperationException($"An Addon instance with the name \"{name}\" already exists.");

            // ReSharper disable once ConvertClosureToMethodGroup
            var addon = new Addon(this, name, priority);
            // Each activation re-collects needed properties and patterns into the cache request
            // and asks the focus detector for a fresh update.
            addon.Activated += _ => this.ReevaluateRequirements();
            this._addons.Add(addon);
            return addon;
        }
    }

    /// <summary>
    /// Removes a previously created addon from the screen readers list of registered addons.
    /// </summary>
    /// <param name="addon">Addon instance that shall be removed. Must not be the default addon created by <see cref="RegisterDefaultAddon"/></param>
    /// <returns>True when the specified object was found in the list and was removed.</returns>
    public bool RemoveAddon(IAddon addon)
    {
        lock (this._addonsLock)
        {
            // The default addon is recognised by its name matching the DefaultAddon type's full
            // name, not by reference.
            if (addon.Name == typeof(DefaultAddon).FullName)
                throw new InvalidOperationException("The default addon cannot be removed.");

            // The cast means only addons produced by this class can be removed; another IAddon
            // implementation causes an InvalidCastException.
            if (this._addons.Remove((Addon)addon))
            {
                // Removing an addon may shrink what must be cached, so requirements are
                // re-evaluated only when something was actually removed.
                this.ReevaluateRequirements();
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Finds and returns an IAddOn instance with the specified name in the screen readers list of registered add ons.
    /// </summary>
    /// <returns>
    /// The found addon instance or null if no addon with specified name could be found 
    /// <seealso cref="CreateAddon(string,int)"/>
    /// <seealso cref="LoadAddonsFromAssembly"/>
    /// </returns>
    public IAddon? FindAddon(string name)
    {
        lock (this._addonsLock)
        {
            return this._addons.FirstOrDefault(x => x.Name == name);
        }
    }

    /// <summary>
    /// Loads addons from a file.
    /// </summary>
    /// <param name="filePath">The file path</param>
    /// <returns>An array of addons found in the specified assembly</returns>
    public IAddon[] LoadAddonsFromAssembly(string filePath)
    {
        lock (this._addonsLock)
        {
            // Loading and registering share one lock section, so no other thread sees a partly
            // registered set of addons.
            var addons = AddonLoader.LoadFromFilePath(filePath, this);
            this.RegisterAddons(addons);
            return addons;
        }
    }

    private void RegisterDefaultAddon()
    {
        lock (this._addonsLock)
        {
            var addons = AddonLoader.LoadFromAssembly(this, Assembly.GetExecutingAssembly());
            this.RegisterAddons(addons);
        }
    }

    /// <summary>
    /// Called from inside other locked sections; the lock is re-entrant for the same thread, so the
    /// nested lock is harmless.
    /// </summary>
    private void RegisterAddons(ExternalAddon[] addons)
    {
        lock (this._addonsLock)
        {
            // All addons are added to the list before any is activated, so an Activated handler
            // that re-evaluates requirements already sees the whole batch.
            foreach (ExternalAddon addon in addons)
            {
                addon.Activated += _ => this.ReevaluateRequirements();
                this._addons.Add(addon);
            }

            // force initial async processing before events are fired
            foreach (ExternalAddon addon in addons)
            {
                addon.Activate();
            }
        }
    }

    /// <summary>
    /// Returns all addons that are currently registered to this screen reader.
    /// </summary>
    public IAddon[] Addons
    {
        get
        {
            lock (this._addonsLock)
            {
                // Returns a snapshot copy, so callers can enumerate it without holding the lock
                // while addons are added or removed.
                return this._addons.ToArray<IAddon>();
            }
        }
    }

    public async Task<IAddon[]> FindResponsibleAddonsAsync(UIAutomationElement element)
    {
        return await AddonHelper.FindResponsibleAddonsAsync(this.Addons, element, CancellationToken.None);
    }

    /// <inheritdoc cref="FindResponsibleAddonsAsync(GarmeVan.UIAutomation.UIAutomationElement)"/>
    public async Task<IAddon[]> FindResponsibleAddonsAsync(UIAutomationElement element, CancellationToken cancellationToken)
    {
        return await AddonHelper.FindResponsibleAddonsAsync(this.Addons, element, cancellationToken);
    }

    /// <summary>
    /// Not locked itself; UpdateNeededElementCachedProperties takes the lock, and the focus
    /// detector call is skipped while stopped.
    /// </summary>
    private void ReevaluateRequirements()
    {
        this.UpdateNeededElementCachedProperties();
        // Passing true here, versus false on a mouse press, selects a different update mode in the
        // detector.
        this._focusDetector?.TriggerManualUpdate(true);
    }

    /// <summary>
    /// Gets notified whenever the current element changes.
    /// </summary>
    public event ScreenReaderElementEventHandler? CurrentElementChanged;

    /// <summary>
    /// Gets notified whenever the focused element changes.
    /// </summary>
    /// <remarks>
    /// Note that this event is handled on a different thread. Make sure to always dispatch
    /// the handling of this message into the context (like a UI thread) first before doing
    /// any work into this event handler.
    /// </remarks>
    public event ScreenReaderElementEventHandler? FocusedElementChanged;

    /// <summary>
    /// Gets notified whenever the window highlight of an internal highlighter order was changed.
    /// </summary>
    public event WindowHandleChangedEventHandler? WindowHandleChanged;

    public event SpeechStartedEvent? SpeechStarted;

    /// <summary>
    /// Occurs when a new log entry is generated.
    /// </summary>
    /// <remarks>
    /// Note that this event is handled on a different thread. Make sure to always dispatch
    /// the handling of this message into the context (like a UI thread) first before doing
    /// any work into this event handler.
    /// </remarks>
    public event LogGeneratedEventHandler? LogGenerated;

    internal void ForwardLogEntry(LogEntry logEntry)
    {
        // Mutates the caller's entry in place: a highlighter log entry with facility "X" is
        // forwarded as "X (Screen Reader UI)".
        logEntry.Facility = logEntry.Facility + " (Screen Reader UI)";
        this.LogGenerated?.Invoke(logEntry);
    }

    private void OnSpeechStarted()
    {
        this.SpeechStarted?.Invoke();
    }

    public float ReSpeakWaitTimeInSeconds { get; set; } = 0.25f;

    public bool AllowSelectElementOnClick { get; set; } = false;

    public bool AllowSpeakPressedKeys { get; set; } = true;

    public JObject AdditionalConfigValues { get; set; } = new JObject();

    public bool ReportFocusedElementPropertyChanges
    {
        get => this._focus.ReportFocusedElementPropertyChanges;
        set => this._focus.ReportFocusedElementPropertyChanges = value;
    }

    public SpeakSpeed SpeakSpeed
    {
        get => this._textSpeechHandler.SpeakSpeed;
        set => this._textSpeechHandler.SpeakSpeed = value;
    }

    public VoiceGender VoiceGenderPreference { get; set; } = VoiceGender.NotSet;

    public bool PlaySoundInsteadOfPause { get; set; } = false;

    public bool AllowFocusDetection { get; set; } = false;

    public bool AutoJumpToSpeakableOnFocusChange { get; set; } = false;

    public bool AutoMoveSystemFocus { get; set; } = false;

    public VirtualKey ScreenReaderKey
    {
        get => this._keyboardShortcuts.ScreenReaderKey;
        set => this._keyboardShortcuts.ScreenReaderKey = value;
    }

    public bool IsSpeaking => this._textSpeechHandler.IsSpeaking;

    /// <summary>
    /// Gets called when the screen reader has finished speaking.
    /// </summary>
    private void OnSpeechCompleted()
    {
        // Speech has ended, so the spoken text-range frame is cleared.
        lock (this._addonsLock)
            this._speakBoundsProvider.ClearBoundsProvider();

        // Auto-reading continues only while the focus object is in auto-read mode and the user
        // setting allows it; the returned task is not awaited.
        if (this._focus.AutoReadModeActivated && this.AllowAutoReadMode)
            this._focus.SelectNextElementForAutoReadAsync();
    }

    public bool UseDetailedAutomationElements
    {
        get
        {
            lock (this._addonsLock)
                return this._useDetailedAutomationElements;
        }
        set
        {
            lock (this._addonsLock)
            {
                // Setting the same value is a no-op, so the walker and cache filter are not
                // rebuilt needlessly.
                if (this._useDetailedAutomationElements == value)
                    return;

                this._useDetailedAutomationElements = value;
                // The raw view walker exposes every element, the content view walker a reduced
                // tree; navigation and searches follow whichever is active.
                this._activeTreeWalker = (this._useDetailedAutomationElements ? this.uiAutomation.SafeRawViewWalker : this.uiAutomation.SafeContentViewWalker);

                // Before Start no cache request exists, and Start reads the flag itself when it
                // creates one.
                if (this._elementCacheRequest != null)
                    this._elementCacheRequest.TreeFilter = this._activeTreeWalker.Condition;
            }
        }
    }

    internal UIAutomationTreeWalkerBase GetTreeWalker() => this._activeTreeWalker;

    internal UIAutomationCacheRequest GetCacheRequest() => this._elementCacheRequest;

    public IShortcut[] KeyboardShortcuts => this._keyboardShortcuts.Shortcuts;

    public PropertyIds[] NeededProperties
    {
        get
        {
            lock (this._addonsLock)
            {
                // Unions every addon's needed property ids with seven properties the reader itself
                // relies on and removes duplicates; e.g. addons asking for ControlType and Name
                // add only Name to the base set.
                return this._addons
                    .SelectMany(x => x.GetNeededPropertyIds())
                    .Concat(
                    new[]
                    {
                    PropertyIds.IsDialog,
                    PropertyIds.ControlType,
                    PropertyIds.BoundingRectangle,
                    PropertyIds.ProcessId,
                    PropertyIds.HasKeyboardFocus,
                    PropertyIds.IsKeyboardFocusable,
                    PropertyIds.AutomationId
                    })
                    .Distinct()
                    .ToArray();
            }
        }
    }

    public PatternIds[] NeededPatterns
    {
        get
        {
            lock (this._addonsLock)
            {
                // Unlike properties, there is no base set of patterns: with no addon asking for
                // any, the array is empty.
                return this._addons
                    .SelectMany(x => x.GetNeededPatternIds())
                    .Distinct()
                    .ToArray();
            }
        }
    }

    public UIAutomationElement? CurrentElement
    {
        get => this._focus.CurrentElement;
        set => this._focus.CurrentElement = value;
    }

    public UIAutomationElement? FocusedElement => this._focus.FocusedElement;

    public IConditionFactory ConditionFactory => UIAutomation.Conditions.ConditionFactory.Instance;

    private void UpdateHighlighters(UIAutomationElement? currentElement, UIAutomationElement? focusedElement)
    {
        // Equals handles nulls, so two null elements also count as coinciding.
        bool isCurrent = Equals(currentElement, focusedElement);

        // When both elements match, the focus frame switches to its "when current" config and the
        // current frame to its "when focused" one, which by default is disabled, so only one frame
        // shows.
        this._focusHighlighter.SetBoundsProvider(focusedElement, isCurrent ? this.FocusHighlighterConfigWhenCurrent : this.FocusHighlighterConfig);
        this._currentHighlighter.SetBoundsProvider(currentElement, isCurrent ? this.CurrentHighlighterConfigWhenFocused : this.CurrentHighlighterConfig);
    }

    private void OnFocusFocusedElementHighlightChanged(UIAutomationElement? element)
    {
        // Called from focus events on other threads; the lock keeps the two highlighter updates
        // paired.
        lock (this._addonsLock)
            this.UpdateHighlighters(this._focus.CurrentElement, element);
    }

    private void OnFocusCurrentElementHighlightChanged(UIAutomationElement? element)
    {
        lock (this._addonsLock)
            this.UpdateHighlighters(element, this._focus.FocusedElement);
    }

    private void OnFocusFocusedElementChanged(UIAutomationElement? element)
    {
        this.FocusedElementChanged?.Invoke(element);
    }

    /// <inheritdoc cref="ScreenReaderFocus.SelectElementAsync(SearchDirection,string,CancellationToken)"/>
    public Task<UIAutomationElement?> SelectElementAsync(SearchDirection direction, string searchTarget = "default", CancellationToken cancellationToken = default)
    {
        return this._focus.SelectElementAsync(direction, searchTarget, cancellationToken);
    }

    /// <inheritdoc cref="ScreenReaderFocus.SelectElementFromPointAsync(Point,CancellationToken)"/>
    public Task<UIAutomationElement?> SelectElementFromPointAsync(Point point, CancellationToken cancellationToken = default)
    {
        return this._focus.SelectElementFromPointAsync(point, cancellationToken);
    }

    private void OnTargetElementChanged(UIAutomationElement element, bool forced)
    {
        // Focus changes from the detector are ignored entirely unless focus detection is enabled.
        if (!this.AllowFocusDetection)
            return;
        this._focus.OnFocusChangeDetected(element, forced);
    }

    private void OnTextSpeechHandlerSpeechUnitBoundsChanged(IBoundsProvider? boundsProvider)
    {
        lock (this._addonsLock)
        {
            // Speech can report bounds before Start or after Dispose-related teardown, when no
            // text-range highlighter exists.
            if (this._speakBoundsProvider == null)
                return;
            this._speakBoundsProvider.SetBoundsProvider(boundsProvider, this._textRangeHighlighterConfig);
        }
    }

    public void OpenDebugWindow(bool shutdownWhenClosed = false)
    {
        lock (this._addonsLock)
        {
            // Only one debug window at a time; a second call while one is open does nothing.
            if (this._debugWindowThread != null)
                return;

            // The factory runs on the form thread, so the window and its Closed handler live on
            // that thread, not the caller's.
            this._debugWindowThread = new FormThread<DebugWindow>(() =>
            {
                var debugWindow = new DebugWindow(this);
                debugWindow.Closed += (_, _) =>
                {
                    // Clearing the field under the lock allows the window to be reopened after it
                    // is closed.
                    lock (this._addonsLock)
                        this._debugWindowThread = null;

                    // Shutdown stops the reader and asks the synchronization context to exit the
                    // application.
                    if (shutdownWhenClosed)
                        this.Shutdown();
                };

                return debugWindow;
            }, ThreadPriority.Normal);

            this._debugWindowThread.Start();
        }
    }

    public Task InvokeCurrentElementAsync()
    {
        // Runs the invoke on a pool thread; exceptions from the element are swallowed there.
        return Task.Run(this.InvokeCurrentElementNow);
    }

    public event ScreenReaderElementInvokedEventHandler? CurrentElementInvoked;

    public void ClearCachedStringTableStrings()
    {
        this._stringTable.Clear();
    }

    private void LoadTextReplacementFile()
    {
        string filePath = Path.Combine(this._assetsDirectoryPath, "text-replacement.json");
        if (!File.Exists(filePath))
            return;

        using var sr = File.OpenText(filePath);
        // The file holds a JSON array of TextReplacement entries; a null result is turned into an
        // empty array by the setter.
        this.TextReplacements = JsonSerializerHelper.DefaultSerializer.Deserialize<TextReplacement[]>(new Newtonsoft.Json.JsonTextReader(sr));
    }

    private void OnStringTableTranslationRequested(IAsyncTranslationRequestEventArgs args)
    {
        // With no subscriber the request is rejected at once, so the string table does not wait
        // for a translation that never arrives.
        if (this.TranslationRequested == null)
            args.Reject();
        else
            this.TranslationRequested(args);
    }

    /// <inheritdoc cref="KeyboardShortcuts.CreateShortcut"/>
    public IShortcut CreateKeyboardShortcut(bool needsScreenReaderKey, bool eatAllKeys, params VirtualKey[] keys)
    {
        lock (this._addonsLock)
        {
            var shortcut = this._keyboardShortcuts.CreateShortcut(needsScreenReaderKey, eatAllKeys, keys);
            // The hooks are started only on the first shortcut and only while running; shortcuts
            // created before Start are picked up by Start instead.
            if (this._keyboardShortcuts.Shortcuts.Length == 1)
            {
                if (this._focusDetector != null)
                {
                    this._keyboardShortcuts.Start(this._keyboardHook);
                    this._keyboardHook.Start(null);
                }
            }

            return shortcut;
        }
    }

    /// <inheritdoc cref="KeyboardShortcuts.RemoveShortcut"/>
    public bool RemoveKeyboardShortcut(IShortcut shortcut)
    {
        lock (this._addonsLock)
        {
            bool removed = this._keyboardShortcuts.RemoveShortcut(shortcut);

            if (removed)
            {
                // Removing the last shortcut while running stops both the shortcut processing and
                // the keyboard hook.
                if (this._keyboardShortcuts.Shortcuts.Length == 0 && this._focusDetector != null)
                {
                    this._keyboardShortcuts.Stop();
                    this._keyboardHook.Stop();
                }
            }

            return removed;
        }
    }

    private void UpdateNeededElementCachedProperties()
    {
        lock (this._addonsLock)
        {
            // Before Start there is no cache request; Start builds one from the then-current addon
            // needs.
            if (this._elementCacheRequest == null)
                return;

            // Properties and patterns are only added, never removed, so a removed addon's needs
            // stay cached.
            foreach (var property in this.NeededProperties)
                this._elementCacheRequest.AddProperty(property);

            foreach (var pattern in this.NeededPatterns)
                this._elementCacheRequest.AddPattern(pattern);
        }
    }

    public void Start()
    {
        lock (this._addonsLock)
        {
            // Already running; a second Start does nothing.
            if (this._focusDetector != null)
                return;
            // The walker must be chosen first because its condition becomes the cache request's
            // tree filter.
            this._activeTreeWalker = (this._useDetailedAutomationElements ? this.uiAutomation.SafeRawViewWalker : this.uiAutomation.SafeContentViewWalker);
            this._elementCacheRequest = this.uiAutomation.CreateCacheRequest(this._activeTreeWalker.Condition, this.NeededProperties, this.NeededPatterns);
            this._textSpeechHandler.Start();
            this._focus.Start();
            this._screenReaderActivator = new ScreenReaderActivator();
            // The detector receives the cache request before its handler is attached and before it
            // is started, so the first focus event already carries cached properties.
            this._focusDetector = new FocusDetector(this.uiAutomation, this.syncContext);
            this._focusDetector.CacheRequest = this._elementCacheRequest;
            this._focusDetector.FocusChanged += this.OnTargetElementChanged;
            this._focusDetector.Start();

            // The mouse hook is started only if click selection was enabled before Start; changing
            // the setting later does not start it.
            if (this.AllowSelectElementOnClick)
                this._mouseHook.Start(null);

            // Shortcuts registered before Start are activated here; later ones are handled by
            // CreateKeyboardShortcut.
            if (this._keyboardShortcuts.Shortcuts.Length > 0)
            {
                this._keyboardShortcuts.Start(this._keyboardHook);
                this._keyboardHook.Start(null);
            }

            // The highlighters are created last and their window handles are announced through
            // WindowHandleChanged.
            this.CreateHighlighter();
        }
    }

    public void Stop()
    {
        lock (this._addonsLock)
        {
            // Not running; Stop is a no-op, which also makes repeated Dispose calls harmless.
            if (this._focusDetector == null)
                return;
            this._textSpeechHandler.Stop();
            this._focusDetector.Dispose();
            this._focusDetector = null;
            this._keyboardShortcuts.Stop();
            this._keyboardHook.Stop();
            this._mouseHook.Stop();
            this._focus.Stop();
            this._screenReaderActivator?.Dispose();
            this._focusHighlighter?.Dispose();
            this._currentHighlighter?.Dispose();
            this._speakBoundsProvider?.Dispose();
        }
    }

    public void Shutdown()
    {
        this.Stop();

        // The exit is posted rather than called directly so it runs on the context's thread; a
        // static lambda captures nothing.
        this.syncContext.Post(
            static _ => { Application.Exit(); },
            state: null
        );
    }

    private void OnKeyboardHookInputReceived(LowLevelHookHandler<User32.KBDLLHOOKSTRUCT> sender, LowLevelHookWatcherPayload<User32.KBDLLHOOKSTRUCT> args)
    {
        // Keys already consumed by the hook are skipped, and with key speaking off the key-state
        // table is not updated at all.
        if (args.ShouldEat || !this.AllowSpeakPressedKeys)
            return;

        switch (args.Message)
        {
            case User32.WindowMessage.WM_KEYDOWN:
            case User32.WindowMessage.WM_SYSKEYDOWN:
                // WM_SYSKEYDOWN covers keys pressed with Alt, so both message pairs feed the same
                // handlers.
                this.OnKeyDown(in args.Data);
                break;

            case User32.WindowMessage.WM_KEYUP:
            case User32.WindowMessage.WM_SYSKEYUP:
                this.OnKeyUp(in args.Data);
                break;
        }
    }

    private void OnMouseHookInputReceived(LowLevelHookHandler<User32.MSLLHOOKSTRUCT> sender, LowLevelHookWatcherPayload<User32.MSLLHOOKSTRUCT> args)
    {
        if (!this.AllowSelectElementOnClick)
            return;

        switch (args.Message)
        {
            // A left press triggers a focus update, and the release then selects the element under
            // the cursor.
            case User32.WindowMessage.WM_LBUTTONDOWN:
                this._focusDetector.TriggerManualUpdate(false);
                break;

            case User32.WindowMessage.WM_LBUTTONUP:
                // ReSharper disable once InconsistentlySynchronizedField
                this.SelectElementFromPointAsync(Cursor.Position);
                break;
        }
    }

    public Task<UIAutomationElement?> FindNextElementAsync(SearchDirection direction, UIAutomationElement? startElement, string searchTarget, CancellationToken cancellationToken = default)
    {
        var task = Task.Run(async () =>
        {
            // A null start yields a null result from inside the task rather than a faulted task.
            if (startElement == null)
                return null;

            var addons = await AddonHelper.FindResponsibleAddonsAsync(this.Addons, startElement, cancellationToken);
            // The addons responsible for the start element decide which element counts as the next
            // target of the named search.
            return await AddonHelper.FindElementAsync(addons, searchTarget, direction, startElement, this._elementCacheRequest!, cancellationToken);
        }, cancellationToken);

        return task;
    }

    public Task<UIAutomationElement?> FindNextElementByConditionAsync(Condition condition, SearchDirection direction, UIAutomationElement? startElement, CancellationToken cancellationToken = default)
    {
        return this.FindNextElementByConditionAsync(condition, direction, startElement, TreeScope.None, null, cancellationToken);
    }

    public Task<UIAutomationElement?> FindNextElementByConditionAsync(Condition condition, SearchDirection direction, UIAutomationElement? startElement, TreeScope treeScopeOverride, UIAutomationElement? root, CancellationToken cancellationToken = default)
    {
        if (startElement == null)
            return Task.FromResult(default(UIAutomationElement));

        // Any direction other than Next or Previous searches only the start element itself with
        // default traversal.
        var finalTreeScope = TreeScope.Element;
        var treeTraversalOptions = TreeTraversalOptions.Default;

        switch (direction)
        {
            case SearchDirection.Next:
                // Next searches ancestors and descendants in normal order unless a scope override
                // other than None is given.
                finalTreeScope = (treeScopeOverride != TreeScope.None) ? treeScopeOverride : TreeScope.Ancestors | TreeScope.Descendants;
                treeTraversalOptions = TreeTraversalOptions.Default;
                break;

            case SearchDirection.Previous:
                finalTreeScope = (treeScopeOverride != TreeScope.None) ? treeScopeOverride : TreeScope.Ancestors;
                // Previous walks ancestors in post-order from last to first, so the nearest
                // preceding element is met first.
                treeTraversalOptions = TreeTraversalOptions.PostOrder | TreeTraversalOptions.LastToFirstOrder;
                break;
        }

        return Task.Run(() =>
        {
            // The caller's condition is converted to a native condition scoped to the start
            // element.
            var finalCondition = ConditionExtensions.From(this._factory, this, condition, startElement, true);
            // Without an explicit root, the search is bounded by the in-process root found from
            // the start element, with IsDialogElement as the callback.
            return startElement.FindFirst(finalTreeScope, treeTraversalOptions, finalCondition, root ?? startElement.GetInProcessRootElementSafe(this._activeTreeWalker, this._elementCacheRequest, IsDialogElement), this._elementCacheRequest);
        }, cancellationToken);
    }

    /// <summary>
    /// Stops the walk at any element whose cached IsDialog value is true; it reads the cache, so
    /// IsDialog must be in the cache request, which NeededProperties ensures.
    /// </summary>
    internal static UIAutomationElementSearchCallbackResult IsDialogElement(UIAutomationElement element)
    {
        return element.Properties.IsDialog.CachedValue ? UIAutomationElementSearchCallbackResult.Stop : UIAutomationElementSearchCallbackResult.Continue;
    }

    public Task<UIAutomationElement[]> FindElementsByConditionAsync(Condition condition, UIAutomationElement? root, TreeScope treeScope, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            // A null root means the whole desktop tree returned by GetRootElement.
            root = root ?? this.uiAutomation.GetRootElement(null);
            var c = ConditionExtensions.From(this._factory, this, condition, root, true);
            return root.FindAll(treeScope, c).ToArray();
        }, cancellationToken);
    }

    public Task<UIAutomationElement?> FindElementByConditionAsync(Condition condition, UIAutomationElement? root, TreeScope treeScope, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            root = root ?? this.uiAutomation.GetRootElement(null);
            var c = ConditionExtensions.From(this._factory, this, condition, root, true);
            // No bounding root or cache request is passed here, unlike
            // FindNextElementByConditionAsync.
            return root.FindFirst(treeScope, TreeTraversalOptions.Default, c, null, null);
        }, cancellationToken);
    }

    public Task<UIAutomationElement?> FindSpeakableElementAsync(UIAutomationElement? element, CancellationToken cancellationToken = default)
    {
        if (element == null)
            return Task.FromResult(default(UIAutomationElement));

        return Task.Run(async () =>
        {
            var addons = await AddonHelper.FindResponsibleAddonsAsync(this.Addons, element, cancellationToken);

            // If the responsible addons can speak the element in normal mode it is returned
            // unchanged.
            if (await AddonHelper.CanSpeakAsync(addons, element, new SpeakSettings { SpeakMode = SpeakMode.Normal }, cancellationToken))
                return element;

            // Otherwise the next element matching the addons' speak directive is searched.
            return await this.FindNextElementAsync(SearchDirection.Next, element, AddonHelper.SpeakElementDirectiveName, cancellationToken);
        }, cancellationToken);
    }

    public Task<bool> CheckElementAsync(Condition condition, UIAutomationElement? element, CancellationToken cancellationToken = default)
    {
        if (element == null)
            return Task.FromResult(false);

        return Task.Run(() =>
        {
            var wholeConditionInScope = ConditionExtensions.From(this._factory, this, condition, element, true);
            return element.CheckCondition(wholeConditionInScope);
        }, cancellationToken);
    }

    public Task<bool> CheckElementIsSearchTargetAsync(UIAutomationElement? element, string searchTarget, CancellationToken cancellationToken = default)
    {
        return Task.Run(async () =>
        {
            if (element == null)
                return false;

            var addons = await AddonHelper.FindResponsibleAddonsAsync(this.Addons, element, cancellationToken);
            // Reuses the addon search and reports only whether it found an element.
            var foundElement = await AddonHelper.FindElementAsync(addons, searchTarget, (SearchDirection)(-1), element, this._elementCacheRequest!, cancellationToken);
            return foundElement != null;
        }, cancellationToken);
    }

    public void Dispose()
    {
        // Stop runs first so the speech manager is stopped before it is disposed.
        this.Stop();

        lock (this._addonsLock)
        {
            this._textSpeechHandler?.Dispose();
            // After this, speech calls that use ?. become no-ops, while properties that forward to
            // it without a null check do not.
            this._textSpeechHandler = null;
        }
    }

    public async Task<UIAutomationElement?> GetParentAsync(UIAutomationElement? element)
    {
        if (element == null)
            return default;

        // Navigation follows the active walker, so the result differs between raw and content
        // views.
        return await Task.Run(() => this.GetTreeWalker().GetParentElement(element, this.GetCacheRequest()));
    }

    /// <inheritdoc cref="IScreenReader.GetParentAsync"/>
    public async Task<UIAutomationElement?> GetNextSiblingAsync(UIAutomationElement? element)
    {
        if (element == null)
            return default;

        return await Task.Run(() => this.GetTreeWalker().GetNextSiblingElement(element, this.GetCacheRequest()));
    }

    /// <inheritdoc cref="IScreenReader.GetParentAsync"/>
    public async Task<UIAutomationElement?> GetPreviousSiblingAsync(UIAutomationElement? element)
    {
        if (element == null)
            return default;

        return await Task.Run(() => this.GetTreeWalker().GetPreviousSiblingElement(element, this.GetCacheRequest()));
    }

    /// <inheritdoc cref="IScreenReader.GetParentAsync"/>
    public async Task<UIAutomationElement?> GetFirstChildAsync(UIAutomationElement? element)
    {
        if (element == null)
            return default;

        return await Task.Run(() => this.GetTreeWalker().GetFirstChildElement(element, this.GetCacheRequest()));
    }

    /// <inheritdoc cref="IScreenReader.GetParentAsync"/>
    public async Task<UIAutomationElement?> GetLastChildAsync(UIAutomationElement? element)
    {
        if (element == null)
            return default;

        return await Task.Run(() => this.GetTreeWalker().GetLastChildElement(element, this.GetCacheRequest()));
    }

    /// <inheritdoc cref="IScreenReader.GetParentAsync"/>
    public async Task<UIAutomationElement?> GetRootAsync(UIAutomationElement? element)
    {
        if (element == null)
            return default;

        // No stop callback is passed, so unlike searches this root walk does not halt at dialogs.
        return await Task.Run(() => element.GetInProcessRootElementSafe(this._activeTreeWalker, this.GetCacheRequest(), null));
    }

    public HighlighterConfig CurrentHighlighterConfigWhenFocused
    {
        get
        {
            lock (this._addonsLock)
                return this._currentHighlighterConfigWhenFocused;
        }
        set
        {
            lock (this._addonsLock)
            {
                this._currentHighlighterConfigWhenFocused = value;
            }
        }
    }

    public HighlighterConfig CurrentHighlighterConfig
    {
        get
        {
            lock (this._addonsLock)
                return this._currentHighlighterConfig;
        }
        set
        {
            lock (this._addonsLock)
            {
                this._currentHighlighterConfig = value;
            }
        }
    }

    public HighlighterConfig FocusHighlighterConfigWhenCurrent
    {
        get
        {
            lock (this._addonsLock)
                return this._focusHighlighterConfigWhenCurrent;
        }
        set
        {
            lock (this._addonsLock)
            {
                this._focusHighlighterConfigWhenCurrent = value;
            }
        }
    }

    public HighlighterConfig FocusHighlighterConfig
    {
        get
        {
            lock (this._addonsLock)
                return this._focusHighlighterConfig;
        }
        set
        {
            lock (this._addonsLock)
            {
                this._focusHighlighterConfig = value;
            }
        }
    }

    public HighlighterConfig TextRangeHighlighterConfig
    {
        get
        {
            lock (this._addonsLock)
                return this._textRangeHighlighterConfig;
        }
        set
        {
            lock (this._addonsLock)
                this._textRangeHighlighterConfig = value;
        }
    }

    /// <summary>
    /// Called from Start while the lock is held; each Start creates fresh highlighters.
    /// </summary>
    private void CreateHighlighter()
    {
        lock (this._addonsLock)
        {
            this._currentHighlighter = new ElementHighlighter(this._currentHighlighterConfig, "screenreader_currentElementHighlighter");
            this._currentHighlighter.LogGenerated += this.ForwardLogEntry;
            this._focusHighlighter = new ElementHighlighter(this._focusHighlighterConfig, "screenreader_focusedElementHighlighter");
            this._focusHighlighter.LogGenerated += this.ForwardLogEntry;
            this._speakBoundsProvider = new ElementHighlighter(this._textRangeHighlighterConfig, "screenreader_textRangeHighlighter");

            // Handles are announced as 64-bit values tagged with their window type so listeners
            // can tell the three windows apart.
            this.WindowHandleChanged?.Invoke(((IntPtr)this._focusHighlighter.WindowHandle).ToInt64(), WindowType.FocusHighlighter);
            this.WindowHandleChanged?.Invoke(((IntPtr)this._currentHighlighter.WindowHandle).ToInt64(), WindowType.CurrentHighlighter);
            this.WindowHandleChanged?.Invoke(((IntPtr)this._speakBoundsProvider.WindowHandle).ToInt64(), WindowType.TextRangeHighlighter);
        }
    }

    public float MaxAutoReadPauseInSeconds { get; set; } = 0.5f;

    public event AsyncTranslationRequestEvent? TranslationRequested;

    internal SpeechManager GetSpeechController() => this._textSpeechHandler;

    public CultureInfo? DefaultCulture
    {
        get => this._textSpeechHandler.DefaultCulture;
        set => this._textSpeechHandler.DefaultCulture = value;
    }

    public CultureInfo? ForceCultureOverride
    {
        get => this._textSpeechHandler.ForceCultureOverride;
        set => this._textSpeechHandler.ForceCultureOverride = value;
    }

    public TextReplacement[]? TextReplacements
    {
        get => this._textSpeechHandler.TextReplacements;
        // Null is stored as an empty array, so the speech manager never holds a null list.
        set => this._textSpeechHandler.TextReplacements = value ?? Array.Empty<TextReplacement>();
    }

    public bool AllowSpeech
    {
        get => this._textSpeechHandler.AllowSpeech;
        set => this._textSpeechHandler.AllowSpeech = value;
    }

    public bool AllowAutoReadMode
    {
        get
        {
            lock (this._addonsLock)
                return this._allowAutoReadMode;
        }
        set
        {
            lock (this._addonsLock)
                this._allowAutoReadMode = value;
        }
    }

    public Task SpeakAsync(SpeakCommand[] commands, BaseSpeakSettings? settings = null, CancellationToken cancellationToken = default)
    {
        // Any pending automatic read is cancelled before new speech is queued.
        this._focus.CancelPendingAutoTalk();

        lock (this._addonsLock)
        {
            var task = this._textSpeechHandler?.SpeakAsync(commands, settings, cancellationToken);

            // After Dispose the handler is null and a completed task is returned instead of
            // speaking.
            return task ?? Task.CompletedTask;
        }
    }

    public void StopSpeech()
    {
        lock (this._addonsLock)
        {
            this._textSpeechHandler?.StopSpeech();
        }
    }

    public async Task SpeakElementAsync(UIAutomationElement? element, SpeakSettings? settings, CancellationToken cancellationToken)
    {
        if (element == null)
            return;

        this._focus.CancelPendingAutoTalk();

        var addons = await AddonHelper.FindResponsibleAddonsAsync(this.Addons, element, cancellationToken);

        await this.SpeakElementWithAddons(addons, element, settings, cancellationToken);
    }

    internal async Task SpeakElementWithAddons(Addon[] addons, UIAutomationElement? element, SpeakSettings? settings, CancellationToken cancellationToken)
    {
        if (element == null)
            return;

        // Missing settings become defaults so addons always receive an instance.
        settings ??= new SpeakSettings();

        var commands = await AddonHelper.SpeakElementRequestAsync(addons, element, settings, this._elementCacheRequest!, cancellationToken);

        await this.SpeakAsync(commands!, settings, cancellationToken);
    }

    private void InvokeCurrentElementNow()
    {
        //Get the current element and try to invoke it via automation patterns.
        UIAutomationElement? element = this.CurrentElement;

        // Dead elements are skipped silently and CurrentElementInvoked is not raised.
        if ((element == null) || !element.IsAlive)
            return;

        try
        {
            bool result = element.Invoke();

            // The event also carries whether the invoke reported success.
            this.CurrentElementInvoked?.Invoke(element, result);
        }
        catch
        {
            //fail silently
        }
    }

    /// <summary>
    /// Keeps the key-state table in step with key presses so ToUnicodeEx sees modifiers, then
    /// speaks the produced text.
    /// </summary>
    private void OnKeyDown(in User32.KBDLLHOOKSTRUCT data)
    {
        var keyState = new KeyState { keyCode = (VirtualKey)data.vkCode, scanCode = data.scanCode };
        var keyCode = keyState.keyCode;

        switch (keyCode)
        {
            // Caps Lock toggles: a press while the entry is 255 clears it; a press while 0 falls
            // to the default branch (20 is outside 186..254) and sets 255, and key-up leaves it
            // alone.
            case VirtualKey.Capital when this._keyboardStates[(int)(short)keyCode] == 255:
                this._keyboardStates[(int)(short)keyCode] = 0;
                break;

            // Index 16 is the generic Shift entry; the side-specific entry is cleared so only the
            // generic one marks Shift as down.
            case VirtualKey.LeftShift or VirtualKey.RightShift:
                this._keyboardStates[16] = byte.MaxValue;
                this._keyboardStates[(int)(short)keyCode] = 0;
                break;

            //In case of an AltGr key -> transform RightMenu into Control & Menu
            case VirtualKey.RightMenu:
                // Setting both index 17 (Control) and 18 (Alt) makes ToUnicodeEx produce AltGr
                // characters.
                this._keyboardStates[17] = byte.MaxValue;
                this._keyboardStates[18] = byte.MaxValue;
                break;

            // Like Shift, Control is tracked only through its generic entry at index 17.
            case VirtualKey.LeftControl or VirtualKey.RightControl:
                this._keyboardStates[17] = byte.MaxValue;
                this._keyboardStates[(int)(short)keyCode] = 0;
                break;

            default:
                // Keys in 186..254 get their scan code remapped from the layout and are not marked
                // as down, so they never act as modifiers for later keys.
                if (186 <= (short)keyCode && (short)keyCode <= 254)
                {
                    // Converts Chars like '.' and '/' to the correct scanCode 
                    keyState.scanCode = User32.MapVirtualKey((uint)(short)keyCode, User32.MAPVK.MAPVK_VK_TO_VSC);
                    break;
                }
                this._keyboardStates[(int)(short)keyCode] = byte.MaxValue;
                break;
        }

        if (this.AllowSpeakPressedKeys)
        {
            // The text is produced now, on the hook thread, so it reflects the modifier state of
            // this exact press.
            var keyText = this.ConvertToString(ref keyState);

            Task.Run(() =>
            {
                lock (this._addonsLock)
                {
                    // The current element is read under the lock, and speech is suppressed when
                    // its cached IsPassword value is true.
                    var element = this.CurrentElement;

                    // Mute in Password textfield
                    if (element?.Properties.IsPassword.CachedValue == true)
                        return;
                }

                // Keys with no character, such as arrows, give null and are not spoken.
                if (keyText != null)
                    this.SpeakAsync(new[] { SpeakCommand.CreateSayText(keyText, SayAs.Text) });
            });
        }
    }

    /// <summary>
    /// Translates a key into text using the foreground thread's keyboard layout and the tracked
    /// modifier states.
    /// </summary>
    private string? ConvertToString(ref KeyState keyState)
    {
        var kbLayOut = User32.GetKeyboardLayout(0);
        var logicalKeys = new StringBuilder(16);
        // A 16-character buffer is used; flag 0 is passed as the last argument.
        var returnValue = NativeWin32.User32Compatibility.ToUnicodeEx((uint)(short)keyState.keyCode, keyState.scanCode, this._keyboardStates, logicalKeys, logicalKeys.Capacity, 0, (nint)kbLayOut);
        // A positive return is the count of characters written; zero or a negative value (a dead
        // key) yields null.
        if (returnValue > 0)
            return logicalKeys.ToString();
        return null;
    }

    private void OnKeyUp(in User32.KBDLLHOOKSTRUCT data)
    {
        var keyCode = (VirtualKey)data.vkCode;
        switch (keyCode)
        {
            // Caps Lock keeps its toggled state on release; only the next press changes it.
            case VirtualKey.Capital:
                break;

            case VirtualKey.LeftShift or VirtualKey.RightShift:
                this._keyboardStates[16] = 0;
                break;

            case VirtualKey.LeftControl or VirtualKey.RightControl:
                this._keyboardStates[17] = 0;
                break;

            case VirtualKey.RightMenu:
                // Releasing AltGr clears both the Control and Alt entries that the press set.
                this._keyboardStates[17] = 0;
                this._keyboardStates[18] = 0;
                break;

            default:
                // Every other key is cleared on release, including OEM keys that were never marked
                // as down.
                this._keyboardStates[(int)(short)keyCode] = 0;
                break;
        }
    }

    public float SpeakPitch
    {
        get => this._textSpeechHandler.SpeakPitch;
        set => this._textSpeechHandler.SpeakPitch = value;
    }

    /// <summary>
    /// Pairs the virtual-key code with a scan code that OnKeyDown may replace before ToUnicodeEx is
    /// called.
    /// </summary>
    private struct KeyState
    {
        public VirtualKey keyCode;
        public uint scanCode;
    }
}
