using System;
using System.Drawing;
using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.ScreenReader.Addons;
using GarmeVan.ScreenReader.Events;
using GarmeVan.ScreenReader.Speech;
using GarmeVan.ScreenReader.Speech.SpeakCommands;
using GarmeVan.UIAutomation;

namespace GarmeVan.ScreenReader;

/// <summary>
/// The screen reader's two cursors: the focused element (the system focus, as the focus detector reports it)
/// and the current element (where reading stands, moved by navigation, by pointer or along with the focus).
/// Each change is offered to the responsible add-ons first, then announced for the highlighters and spoken.
/// </summary>
internal sealed class ScreenReaderFocus
{
    private readonly ScreenReader _screenReader;
    private readonly SynchronizationContext _syncContext;
    private readonly object _lock = new object();
    private UIAutomationElement? _currentElement;
    private UIAutomationElement? _focusedElement;
    private UIElementPropertyWatcher? _propertyWatcher;
    private UIElementLiveAreaWatcher? _liveAreaWatcher;
    private UIElementLifeTimeWatcher? _lifeTimeWatcher;
    private CancellationTokenSource? _pendingTalk;

    public ScreenReaderFocus(ScreenReader screenReader, SynchronizationContext syncContext)
    {
        _screenReader = screenReader;
        _syncContext = syncContext;
    }

    public event ScreenReaderElementEventHandler? CurrentElementChanged;
    public event ScreenReaderElementEventHandler? CurrentElementHighlightChanged;
    public event ScreenReaderElementEventHandler? FocusedElementChanged;
    public event ScreenReaderElementEventHandler? FocusedElementHighlightChanged;

    public bool ReportFocusedElementPropertyChanges { get; set; }

    /// <summary>True while reading goes on from element to element after a navigation.</summary>
    public bool AutoReadModeActivated { get; private set; }

    public UIAutomationElement? CurrentElement
    {
        get
        {
            lock (_lock)
                return _currentElement;
        }
        set => SetCurrentElement(value);
    }

    public UIAutomationElement? FocusedElement
    {
        get
        {
            lock (_lock)
                return _focusedElement;
        }
    }

    public void Start()
    {
        lock (_lock)
        {
            _propertyWatcher ??= new UIElementPropertyWatcher(_screenReader.uiAutomation, _syncContext, _screenReader.GetTreeWalker(), _screenReader.GetCacheRequest());
            _propertyWatcher.PropertyChanged += OnFocusedElementPropertyChanged;
            _liveAreaWatcher ??= new UIElementLiveAreaWatcher(_screenReader.uiAutomation, _syncContext, _screenReader.GetTreeWalker(), _screenReader.GetCacheRequest());
            _liveAreaWatcher.LiveAreaChanged += OnLiveAreaChanged;
            _lifeTimeWatcher ??= new UIElementLifeTimeWatcher(_screenReader.uiAutomation, _syncContext, _screenReader.GetTreeWalker(), _screenReader.GetCacheRequest());
            _lifeTimeWatcher.ElementIsAliveChanged += OnCurrentElementRemoved;
        }
    }

    public void Stop()
    {
        CancelPendingAutoTalk();
        lock (_lock)
        {
            AutoReadModeActivated = false;
            if (_propertyWatcher == null)
                return;
            _propertyWatcher.PropertyChanged -= OnFocusedElementPropertyChanged;
            _propertyWatcher.Element = null;
            _propertyWatcher = null;
            _liveAreaWatcher!.LiveAreaChanged -= OnLiveAreaChanged;
            _liveAreaWatcher.Element = null;
            _liveAreaWatcher = null;
            _lifeTimeWatcher!.ElementIsAliveChanged -= OnCurrentElementRemoved;
            _lifeTimeWatcher.Element = null;
            _lifeTimeWatcher = null;
        }
    }

    /// <summary>Drops a talk that waits to begin (direct speech replaces it).</summary>
    public void CancelPendingAutoTalk()
    {
        lock (_lock)
        {
            _pendingTalk?.Cancel();
            _pendingTalk = null;
        }
    }

    /// <summary>
    /// Moves the current element to the next or previous element that matches the search target and speaks it;
    /// says so when there is none.
    /// </summary>
    public async Task<UIAutomationElement?> SelectElementAsync(SearchDirection direction, string searchTarget, CancellationToken cancellationToken)
    {
        var element = await _screenReader.FindNextElementAsync(direction, CurrentElement ?? FocusedElement, searchTarget, cancellationToken);
        if (element == null)
        {
            AutoReadModeActivated = false;
            await _screenReader.SpeakAsync(new[] { SpeakCommand.CreateSayText(AccessibilityDescriptions.NoMoreElementsFound, SayAs.Text) }, null, cancellationToken);
            return null;
        }

        AutoReadModeActivated = true;
        return await SelectAsync(new SelectElementSettings { Element = element, ScrollIntoView = true, CancellationToken = cancellationToken });
    }

    /// <summary>Makes the speakable element under the point the current element and speaks it.</summary>
    public async Task<UIAutomationElement?> SelectElementFromPointAsync(Point point, CancellationToken cancellationToken)
    {
        AutoReadModeActivated = false;
        var element = await Task.Run(() => _screenReader.uiAutomation.StableElementFromPoint(point, _screenReader.GetTreeWalker(), _screenReader.GetCacheRequest(), cancellationToken), cancellationToken);
        element = await _screenReader.FindSpeakableElementAsync(element, cancellationToken) ?? element;
        if (element == null)
            return null;

        return await SelectAsync(new SelectElementSettings { Element = element, CancellationToken = cancellationToken });
    }

    /// <summary>In auto-read mode: after a pause, goes on to the next element.</summary>
    public async Task SelectNextElementForAutoReadAsync()
    {
        var pause = Schedule(_screenReader.MaxAutoReadPauseInSeconds);
        if (pause != null && await pause && AutoReadModeActivated)
            await SelectElementAsync(SearchDirection.Next, AddonHelper.SpeakElementDirectiveName, CancellationToken.None);
    }

    /// <summary>
    /// The focus detector saw the system focus move: the element (as the add-ons select it) becomes the focused
    /// element and, when speakable or after a jump to the next speakable one, the current element, spoken after a short wait.
    /// </summary>
    public void OnFocusChangeDetected(UIAutomationElement element, bool forced)
    {
        if (element == null || (!forced && Equals(element, FocusedElement)))
            return;

        Task.Run(async () =>
        {
            var old = FocusedElement;
            var addons = await AddonHelper.FindResponsibleAddonsAsync(_screenReader.Addons, element, CancellationToken.None);
            var focused = await AddonHelper.SelectFocusedElementRequestAsync(addons, element, old, _screenReader.GetCacheRequest(), CancellationToken.None);
            if (focused == null)
                return;

            lock (_lock)
            {
                _focusedElement = focused;
                AutoReadModeActivated = false;
                if (_propertyWatcher != null)
                {
                    _propertyWatcher.PropertiesToWatch = ControlRoleRegistry.Get(focused)?.WatchableProperties;
                    _propertyWatcher.Element = ReportFocusedElementPropertyChanges ? focused : null;
                }

                if (_liveAreaWatcher != null)
                    _liveAreaWatcher.Element = focused;
            }

            FocusedElementChanged?.Invoke(focused);
            FocusedElementHighlightChanged?.Invoke(focused);

            var target = focused;
            if (_screenReader.AutoJumpToSpeakableOnFocusChange)
                target = await _screenReader.FindSpeakableElementAsync(focused, CancellationToken.None) ?? focused;

            await SelectAsync(new SelectElementSettings { Element = target, IsFromFocusChange = true, ResponsibleAddons = addons }, _screenReader.ReSpeakWaitTimeInSeconds);
        });
    }

    private async Task<UIAutomationElement?> SelectAsync(SelectElementSettings settings, float speakDelayInSeconds = 0f)
    {
        var element = settings.Element;
        var addons = settings.ResponsibleAddons ?? await AddonHelper.FindResponsibleAddonsAsync(_screenReader.Addons, element, settings.CancellationToken);
        element = await AddonHelper.SelectCurrentElementRequestAsync(addons, element, CurrentElement, _screenReader.GetCacheRequest(), settings.CancellationToken);
        if (element == null)
            return null;

        if (settings.ScrollIntoView)
            element.ScrollIntoView();

        if (_screenReader.AutoMoveSystemFocus && !settings.IsFromFocusChange)
            element.Focus();

        SetCurrentElement(element);

        var talk = Schedule(speakDelayInSeconds);
        if (talk != null && await talk)
            await _screenReader.SpeakElementWithAddons(addons, element, new SpeakSettings(), settings.CancellationToken);

        return element;
    }

    private void SetCurrentElement(UIAutomationElement? element)
    {
        lock (_lock)
        {
            if (Equals(_currentElement, element))
                return;
            _currentElement = element;
            if (_lifeTimeWatcher != null)
                _lifeTimeWatcher.Element = element;
        }

        CurrentElementChanged?.Invoke(element);
        CurrentElementHighlightChanged?.Invoke(element);
    }

    private void OnFocusedElementPropertyChanged(UIAutomationElement sender, UIAutomation.Enums.PropertyIds propertyId, object value)
    {
        if (!ReportFocusedElementPropertyChanges || !Equals(sender, FocusedElement))
            return;

        _ = SelectAsync(new SelectElementSettings { Element = sender, IsFromFocusChange = true }, _screenReader.ReSpeakWaitTimeInSeconds);
    }

    /// <summary>A live region in the focused window changed: spoken at once when assertive, after the current speech when polite.</summary>
    private void OnLiveAreaChanged(UIAutomationElement sender, Interop.UIAutomationClient.LiveSetting liveSetting)
    {
        var settings = new SpeakSettings { Append = liveSetting != Interop.UIAutomationClient.LiveSetting.Assertive };
        _ = Task.Run(async () =>
        {
            var addons = await AddonHelper.FindResponsibleAddonsAsync(_screenReader.Addons, sender, CancellationToken.None);
            await _screenReader.SpeakElementWithAddons(addons, sender, settings, CancellationToken.None);
        });
    }

    /// <summary>The current element left the tree: reading has no element any more.</summary>
    private void OnCurrentElementRemoved(UIAutomationElement element)
    {
        lock (_lock)
        {
            if (!Equals(_currentElement, element))
                return;
        }

        SetCurrentElement(null);
    }

    /// <summary>
    /// Waits the delay as the pending talk; true when no other talk or direct speech replaced it meanwhile.
    /// </summary>
    private async Task<bool>? Schedule(float delayInSeconds)
    {
        var cts = new CancellationTokenSource();
        lock (_lock)
        {
            _pendingTalk?.Cancel();
            _pendingTalk = cts;
        }

        try
        {
            await Task.Delay(TimeSpan.FromSeconds(Math.Max(0f, delayInSeconds)), cts.Token);
        }
        catch (OperationCanceledException)
        {
            return false;
        }

        lock (_lock)
        {
            if (_pendingTalk != cts)
                return false;
            _pendingTalk = null;
            return true;
        }
    }
}
