/*
 * Keeps an on-screen keyboard's WPF view in step with an IVirtualKeyboard service and a
 * KeyboardLayouts list. The constructor subscribes to their change events and then runs each
 * Update method once, so the initial state comes from the same code the handlers use. A layout
 * change rebuilds the expanded and collapsed KeyRowViewModel arrays and picks a view for the
 * current mode. A mode change starts the auto-collapse or auto-expand DispatcherTimer, and the
 * timer's tick changes the keyboard's size. Six modifier lock states, the lock-key LEDs and the
 * click sound are also held here, and every change is reported through OnPropertyChanged.
 */
using System;
using System.Linq;
using System.Windows;
using GarmeVan.Common;
using System.Windows.Threading;
using GarmeVan.WPF;
using GarmeVan.WPF.ViewModels;
using Vanara.PInvoke;
using GarmeVan.VirtualKeyboard;
using GarmeVan.Modules.Contracts.Audio;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.SpeechRecognizer;
using GarmeVan.Modules.Contracts.VirtualKeyboard;
using GarmeVan.VirtualKeyboard.KeyboardLayout;
using IVirtualKeyboard = GarmeVan.Modules.Contracts.VirtualKeyboard.IVirtualKeyboard;
using static GarmeVan.VirtualKeyboard.VirtualKeyboardLayout;

namespace GarmeVan.Modules.VirtualKeyboard.Ui.ViewModels
{
    /// <summary>
    /// Each KeyRowViewModel is created with a reference to this instance, so rows can reach its
    /// internal members and modifier state.
    /// </summary>
    public class VirtualKeyboardViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// A timer is created only the first time its setting is enabled, and stays null until
        /// then; Update methods stop it, and only the mode handler starts it.
        /// </summary>
        private DispatcherTimer autoCollapseTimer;
        private DispatcherTimer autoExpandTimer;
        /// <summary>
        /// Null while the click sound is off or no file path is set; otherwise owned here and
        /// disposed on replacement or in Dispose.
        /// </summary>
        private ISound sound;

        private readonly KeyboardLayouts keyboardLayouts;
        internal readonly IVirtualKeyboard virtualKeyboard;
        private readonly KeySynthesizer keySynthesizer;
        private readonly ISpeechRecognizer speechRecognizer;
        internal readonly ILocalization localization;
        private readonly IAudio audio;

        /// <summary>
        /// None means the modifier is not held. ResetSingleModifiers clears only Single, so any
        /// other state outlives it until ResetModifiers.
        /// </summary>
        private ModifierLockState altLockState;
        private ModifierLockState altGrLockState;
        private ModifierLockState ctrlLockState;
        private ModifierLockState shiftLockState;
        private ModifierLockState winLockState;
        private ModifierLockState appsLockState;
        /// <summary>
        /// Rebuilt on every non-null layout change; until then both are null and Rows falls back to
        /// an empty array.
        /// </summary>
        private KeyRowViewModel[] collapsedRows;
        private KeyRowViewModel[] expandedRows;
        private KeyInfo[] keyMap;
        /// <summary>
        /// The last non-null layout; OnModeChanged reads its mode-to-view mapping and default view.
        /// </summary>
        private VirtualKeyboardLayout keyboardLayout;
        private int pageIndex;
        private SimpleCommand toggleDockStateCommand, toggleExpandStateCommand;
        private string view;
        /// <summary>
        /// The inverse of HideWhenCollapsed; OnExpandStateChanged sends its expanded-state
        /// notifications only while this is true.
        /// </summary>
        private bool showLedButtons;

        /// <summary>
        /// Strings are looked up on every read, so LocalizationOnLanguageChanged only has to raise
        /// these names again.
        /// </summary>
        public string AriaLabel => localization.GetString("virtualKeyboardAriaLabel");
        public string DockUndockAriaLabel => localization.GetString("virtualKeyboardDockUndockAriaLabel");
        public string KeyboardLayoutAriaLabel => localization.GetString("virtualKeyboardKeyboardLayoutAriaLabel");
        public string ExpandCollapseAriaLabel => localization.GetString("virtualKeyboardExpandCollapseAriaLabel");

        /// <summary>
        /// Handlers are attached before the Update calls run. The last call treats the current
        /// layout as a fresh change, which builds the rows, picks the view and starts the timer
        /// that matches the current mode.
        /// </summary>
        public VirtualKeyboardViewModel(IVirtualKeyboard virtualKeyboard, KeySynthesizer keySynthesizer, KeyboardLayouts keyboardLayouts, ISpeechRecognizer speechRecognizer, ILocalization localization, Contracts.Environment.IEnvironment environment, IAudio audio)
        {
            this.localization = localization;
            this.virtualKeyboard = virtualKeyboard;
            this.keyboardLayouts = keyboardLayouts;
            this.keySynthesizer = keySynthesizer;
            this.speechRecognizer = speechRecognizer;
            this.audio = audio;
            // A snapshot taken once; it counts installed layouts for the language changer and is
            // not refreshed by the Changed event.
            AvailableKeyboardLayouts = keyboardLayouts.Installed.ToArray();
            KeyMap = this.keySynthesizer.KeyMap;
            this.speechRecognizer.IsListeningChanged += SpeechRecognizerSystemIsListeningChanged;
            virtualKeyboard.PlayClickSoundChanged += VirtualKeyboardModuleOnPlayClickSoundChanged;
            virtualKeyboard.ClickSoundFilePathChanged += VirtualKeyboardModuleOnClickSoundFilePathChanged;
            // The event argument is ignored; the update reads the current settings directly from
            // virtualKeyboard.
            virtualKeyboard.AutoCollapseChanged += _ =>
            {
                UpdateAutoCollapse();
            };
            virtualKeyboard.AutoExpandChanged += _ =>
            {
                UpdateAutoExpand();
            };
            virtualKeyboard.ShowLanguageChangerChanged += VirtualKeyboardModuleOnShowLanguageChangerChanged;
            virtualKeyboard.ShowDockUndockButtonChanged += VirtualKeyboardModuleOnShowDockUndockButtonChanged;
            virtualKeyboard.ScaleFactorChanged += VirtualKeyboardOnScaleFactorChanged;
            virtualKeyboard.HideWhenCollapsedChanged += VirtualKeyboardModuleOnHideWhenCollapsedChanged;
            virtualKeyboard.LayoutChanged += VirtualKeyboardModuleOnLayoutChanged;
            virtualKeyboard.ModeChanged += VirtualKeyboardModuleOnModeChanged;
            virtualKeyboard.Expanded += VirtualKeyboardModule_OnExpandStateChanged;
            virtualKeyboard.Collapsed += VirtualKeyboardModule_OnExpandStateChanged;
            virtualKeyboard.Docked += VirtualKeyboardModule_OnDockCollapseStateChanged;
            virtualKeyboard.Undocked += VirtualKeyboardModule_OnDockCollapseStateChanged;
            this.keyboardLayouts.Changed += KeyboardLayoutsOnChanged;
            this.localization.LanguageChanged += LocalizationOnLanguageChanged;

            UpdateSound();
            UpdateAutoCollapse();
            UpdateAutoExpand();
            UpdateLanguageChangerVisibility();
            UpdateDockUndockVisibility();
            UpdateScaleFactor();
            UpdateHideWhenCollapsedVisibility();
            VirtualKeyboardModuleOnLayoutChanged(virtualKeyboard.Layout);
        }

        /// <summary>
        /// Always disposes and clears the previous sound first, so a change of setting or path
        /// never leaves two sounds alive. A new sound is created only when clicks are enabled and
        /// the path is not blank or whitespace.
        /// </summary>
        private void UpdateSound()
        {
            (sound as IDisposable)?.Dispose();
            sound = null;
            if (!virtualKeyboard.PlayClickSound)
                return;

            if (string.IsNullOrWhiteSpace(virtualKeyboard.ClickSoundFilePath))
                return;

            sound = audio.CreateSound(new PlayAudioSettings { FilePath = virtualKeyboard.ClickSoundFilePath });
        }

        /// <summary>
        /// Stops the timer and, when auto-collapse is off, leaves it stopped. Otherwise the timer
        /// is created once, so Tick is attached only once, and gets a new interval. A timeout of 3
        /// gives a 3-second interval. The timer is not started here.
        /// </summary>
        private void UpdateAutoCollapse()
        {
            autoCollapseTimer?.Stop();
            if (!virtualKeyboard.AutoCollapse)
                return;

            if (autoCollapseTimer == null)
            {
                autoCollapseTimer = new DispatcherTimer();
                autoCollapseTimer.Tick += OnAutoCollapseTimerOnTick;
            }

            autoCollapseTimer.Interval = TimeSpan.FromSeconds(virtualKeyboard.AutoCollapseTimeoutInSeconds);
        }

        /// <summary>
        /// Mirrors UpdateAutoCollapse for the auto-expand timer and its timeout.
        /// </summary>
        private void UpdateAutoExpand()
        {
            autoExpandTimer?.Stop();
            if (!virtualKeyboard.AutoExpand)
                return;

            if (autoExpandTimer == null)
            {
                autoExpandTimer = new DispatcherTimer();
                autoExpandTimer.Tick += OnAutoExpandTimerOnTick;
            }

            autoExpandTimer.Interval = TimeSpan.FromSeconds(virtualKeyboard.AutoExpandTimeoutInSeconds);
        }

        private void UpdateLanguageChangerVisibility()
        {
            // Shown only when the setting is on and at least two layouts are installed; with a
            // single layout the changer stays collapsed even if enabled.
            LanguageChangerVisibility = virtualKeyboard.ShowKeyboardLanguageChanger && AvailableKeyboardLayouts.Length > 1 ? Visibility.Visible : Visibility.Collapsed;
            OnPropertyChanged(nameof(LanguageChangerVisibility));
        }

        private void UpdateDockUndockVisibility()
        {
            DockUndockVisibility = virtualKeyboard.ShowDockUndockButton ? Visibility.Visible : Visibility.Collapsed;
            OnPropertyChanged(nameof(DockUndockVisibility));
        }

        private void UpdateScaleFactor()
        {
            // A null ScaleFactor from the keyboard falls back to the window-wide scale factor.
            ScaleFactor = virtualKeyboard.ScaleFactor ?? StyleProperties.WindowScaleFactor;
            OnPropertyChanged(nameof(ScaleFactor));
        }

        private void UpdateHideWhenCollapsedVisibility()
        {
            showLedButtons = !virtualKeyboard.HideWhenCollapsed;
            OnPropertyChanged("ExpandedRowsVisibility");
        }

        private void LocalizationOnLanguageChanged(string _)
        {
            OnPropertyChanged(nameof(AriaLabel));
            OnPropertyChanged(nameof(DockUndockAriaLabel));
            OnPropertyChanged(nameof(KeyboardLayoutAriaLabel));
            OnPropertyChanged(nameof(ExpandCollapseAriaLabel));
        }

        private void SpeechRecognizerSystemIsListeningChanged(bool _)
        {
            OnPropertyChanged(nameof(IsSpeechRecognizerListening));
            OnPropertyChanged(nameof(IsSpeechRecognizerListeningVisibility));
        }

        /// <summary>
        /// Detaches the layout, mode, expand, dock and layout-list handlers and releases the click
        /// sound.
        /// </summary>
        public void Dispose()
        {
            virtualKeyboard.LayoutChanged -= VirtualKeyboardModuleOnLayoutChanged;
            virtualKeyboard.ModeChanged -= VirtualKeyboardModuleOnModeChanged;
            virtualKeyboard.Expanded -= VirtualKeyboardModule_OnExpandStateChanged;
            virtualKeyboard.Collapsed -= VirtualKeyboardModule_OnExpandStateChanged;
            virtualKeyboard.Docked -= VirtualKeyboardModule_OnDockCollapseStateChanged;
            virtualKeyboard.Undocked -= VirtualKeyboardModule_OnDockCollapseStateChanged;
            keyboardLayouts.Changed -= KeyboardLayoutsOnChanged;
            (sound as IDisposable)?.Dispose();
        }

        /// <summary>
        /// Raised by TriggerLedStatusCheck before the three lock-key properties are reported again.
        /// </summary>
        public event LedStatusCheckEventHandler LedStatusCheck;

        /// <summary>
        /// Picks the view of the first mapping whose modes contain the current mode, or else the
        /// layout's default view. If no layout is loaded, or both lookups are null, View keeps its
        /// old value. With mode Numeric and a mapping whose Modes contains Numeric and whose View
        /// is "num", View becomes "num".
        /// </summary>
        private void OnModeChanged()
        {
            var keyboardMode = Mode;
            var viewName = keyboardLayout?.ModeToViewMapping.FirstOrDefault(a => a.Modes.Contains(keyboardMode))?.View;
            viewName ??= keyboardLayout?.DefaultView;
            if (viewName != null)
                View = viewName;
        }

        /// <summary>
        /// Only the Single state returns to None, and each assignment raises the matching
        /// Is*Pressed name.
        /// </summary>
        internal void ResetSingleModifiers()
        {
            if (ShiftLockState == ModifierLockState.Single)
                ShiftLockState = ModifierLockState.None;

            if (AltLockState == ModifierLockState.Single)
                AltLockState = ModifierLockState.None;

            if (AltGrLockState == ModifierLockState.Single)
                AltGrLockState = ModifierLockState.None;

            if (CtrlLockState == ModifierLockState.Single)
                CtrlLockState = ModifierLockState.None;

            if (WinLockState == ModifierLockState.Single)
                WinLockState = ModifierLockState.None;

            if (AppsLockState == ModifierLockState.Single)
                AppsLockState = ModifierLockState.None;
        }

        /// <summary>
        /// Clears all six modifiers and sets scroll lock off, num lock on and caps lock off. Those
        /// three are written to virtualKeyboard, which raises nothing here, so they are notified
        /// explicitly afterwards.
        /// </summary>
        internal void ResetModifiers()
        {
            ShiftLockState = ModifierLockState.None;
            AltLockState = ModifierLockState.None;
            AltGrLockState = ModifierLockState.None;
            CtrlLockState = ModifierLockState.None;
            WinLockState = ModifierLockState.None;
            AppsLockState = ModifierLockState.None;

            virtualKeyboard.IsScrollLock = false;
            virtualKeyboard.IsNumLock = true;
            virtualKeyboard.IsCapsLock = false;

            NotifyModifierKeyChanged(VirtualKey.VK_CAPITAL);
            NotifyModifierKeyChanged(VirtualKey.VK_NUMLOCK);
            NotifyModifierKeyChanged(VirtualKey.VK_SCROLL);
        }

        /// <summary>
        /// Stops and then replays the click, so a new key press restarts the sound instead of
        /// waiting for it to end. Nothing happens while sound is null.
        /// </summary>
        internal void StopClickSound()
        {
            sound?.Stop();
            sound?.PlayAsync();
        }

        /// <summary>
        /// Expanded rows are used when the keyboard is expanded, and also when HideWhenCollapsed is
        /// set. For example, collapsed with HideWhenCollapsed true still returns expandedRows.
        /// Otherwise collapsed rows are used.
        /// </summary>
        public KeyRowViewModel[] Rows => (virtualKeyboard.IsExpanded || virtualKeyboard.HideWhenCollapsed ? expandedRows : collapsedRows) ?? Array.Empty<KeyRowViewModel>();

        /// <summary>
        /// Flattens all rows into a new array on every read.
        /// </summary>
        public KeyViewModel[] Keys => Rows.SelectMany(a => a.Keys).ToArray();

        /// <summary>
        /// Notifies only when a different array reference is assigned.
        /// </summary>
        public KeyInfo[] KeyMap { get => keyMap; set { if (keyMap == value) return; keyMap = value; OnPropertyChanged(); } }
        public bool IsSpeechRecognizerListening => speechRecognizer.IsListening;
        /// <summary>
        /// Hidden rather than Collapsed, so the indicator keeps its layout space when not
        /// listening.
        /// </summary>
        public Visibility IsSpeechRecognizerListeningVisibility => IsSpeechRecognizerListening ? Visibility.Visible : Visibility.Hidden;
        public bool IsCapsLock => virtualKeyboard.IsCapsLock;
        public bool IsScrollLock => virtualKeyboard.IsScrollLock;
        public bool IsNumLock => virtualKeyboard.IsNumLock;

        /// <summary>
        /// Any state other than None, including Single, counts as pressed.
        /// </summary>
        public bool IsShiftPressed => ShiftLockState != ModifierLockState.None;
        public bool IsAltPressed => AltLockState != ModifierLockState.None;
        public bool IsAltGrPressed => AltGrLockState != ModifierLockState.None;
        public bool IsCtrlPressed => CtrlLockState != ModifierLockState.None;
        public bool IsWinPressed => WinLockState != ModifierLockState.None;
        public bool IsAppsPressed => AppsLockState != ModifierLockState.None;

        public Visibility LanguageChangerVisibility { get; private set; }
        public Visibility DockUndockVisibility { get; private set; }

        public KeyboardLayout[] AvailableKeyboardLayouts { get; }
        public double ScaleFactor { get; private set; }

        /// <summary>
        /// Assigning the current value does nothing; assigning null selects the default layout.
        /// Changed on keyboardLayouts also reaches KeyboardLayoutsOnChanged, which raises this
        /// property again.
        /// </summary>
        public KeyboardLayout CurrentKeyboardLayout
        {
            get => keyboardLayouts.Current;
            set
            {
                if (keyboardLayouts.Current == value)
                    return;

                keyboardLayouts.Current = value ?? keyboardLayouts.Default;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Each setter raises only the derived Is*Pressed name, and does so on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public ModifierLockState ShiftLockState { get => shiftLockState; set { shiftLockState = value; OnPropertyChanged(nameof(IsShiftPressed)); } }
        public ModifierLockState AltLockState { get => altLockState; set { altLockState = value; OnPropertyChanged(nameof(IsAltPressed)); } }
        public ModifierLockState AltGrLockState { get => altGrLockState; set { altGrLockState = value; OnPropertyChanged(nameof(IsAltGrPressed)); } }
        public ModifierLockState CtrlLockState { get => ctrlLockState; set { ctrlLockState = value; OnPropertyChanged(nameof(IsCtrlPressed)); } }
        public ModifierLockState WinLockState { get => winLockState; set { winLockState = value; OnPropertyChanged(nameof(IsWinPressed)); } }
        public ModifierLockState AppsLockState { get => appsLockState; set { appsLockState = value; OnPropertyChanged(nameof(IsAppsPressed)); } }

        /// <summary>
        /// The view model holds no mode of its own; the ModeChanged event brings the change back to
        /// VirtualKeyboardModuleOnModeChanged.
        /// </summary>
        public KeyboardMode Mode { get => virtualKeyboard.Mode; set => virtualKeyboard.Mode = value; }
        public string View { get => view; set { if (view == value) return; view = value; OnPropertyChanged(); } }

        /// <summary>
        /// Reset to 0 whenever the keyboard expands or collapses.
        /// </summary>
        public int PageIndex { get => pageIndex; set { if (pageIndex == value) return; pageIndex = value; OnPropertyChanged(); } }

        public bool IsExpanded => virtualKeyboard.IsExpanded;

        public bool IsDocked => virtualKeyboard.IsDocked;
        public Visibility IsDockedVisibility => virtualKeyboard.IsDocked ? Visibility.Visible : Visibility.Collapsed;

        /// <summary>
        /// Undocks when docked and docks otherwise; the command parameter is ignored. The Docked
        /// and Undocked events then refresh IsDocked.
        /// </summary>
        public SimpleCommand ToggleDockStateCommand => toggleDockStateCommand ??= new SimpleCommand(a =>
        {
            if (virtualKeyboard.IsDocked)
            {
                virtualKeyboard.Undock();
                return;
            }

            virtualKeyboard.Dock();
        });
        public SimpleCommand ToggleExpandStateCommand => toggleExpandStateCommand ??= new SimpleCommand(OnToggleExpandState);

        /// <summary>
        /// Ignores the changed layout passed in. It assigns the foreground thread's keyboard layout
        /// to every KeyInfo in KeyMap and then raises the layout and key map names.
        /// </summary>
        private void KeyboardLayoutsOnChanged(KeyboardLayout changedLayout)
        {
            var keyboardLayout = KeyInfo.GetKeyboardLayoutOfForegroundThread();
            foreach (var keyInfo in KeyMap)
                keyInfo.KeyboardLayout = keyboardLayout;

            OnPropertyChanged(nameof(CurrentKeyboardLayout));
            OnPropertyChanged(nameof(KeyMap));
        }

        /// <summary>
        /// Any dock change stops both timers; they start again only on the next mode change.
        /// </summary>
        private void VirtualKeyboardModule_OnDockCollapseStateChanged()
        {
            autoCollapseTimer?.Stop();
            autoExpandTimer?.Stop();
            OnPropertyChanged(nameof(IsDockedVisibility));
            OnPropertyChanged(nameof(IsDocked));
        }

        /// <summary>
        /// Acts once: it stops both timers, then expands only when the mode is not Numeric.
        /// </summary>
        private void OnAutoExpandTimerOnTick(object sender, EventArgs e)
        {
            autoCollapseTimer?.Stop();
            autoExpandTimer?.Stop();

            if (virtualKeyboard.Mode != KeyboardMode.Numeric)
                virtualKeyboard.Expand(false, false);
        }

        /// <summary>
        /// Acts once: it stops both timers, then collapses only when the mode is still Numeric.
        /// </summary>
        private void OnAutoCollapseTimerOnTick(object sender, EventArgs e)
        {
            autoCollapseTimer?.Stop();
            autoExpandTimer?.Stop();

            if (virtualKeyboard.Mode == KeyboardMode.Numeric)
                virtualKeyboard.Collapse(false, false);
        }

        /// <summary>
        /// Numeric mode stops the expand timer and starts the collapse timer; any other mode does
        /// the reverse. The "IsEnabled == false" test is false for a null timer, so a disabled
        /// feature never starts. For example, with auto-collapse on and the mode switched to
        /// Numeric, the keyboard collapses after the configured seconds unless the mode changes
        /// first.
        /// </summary>
        private void VirtualKeyboardModuleOnModeChanged(KeyboardMode keyboardMode)
        {
            OnModeChanged();
            OnPropertyChanged("ExpandedRowsVisibility");

            if (keyboardMode == KeyboardMode.Numeric)
            {
                autoExpandTimer?.Stop();
                if (autoCollapseTimer?.IsEnabled == false)
                    autoCollapseTimer?.Start();
            }
            else
            {
                autoCollapseTimer?.Stop();
                if (autoExpandTimer?.IsEnabled == false)
                    autoExpandTimer?.Start();
            }
        }

        /// <summary>
        /// Returns to the first page and picks the view again for the new size. The expanded-state
        /// names are raised only while showLedButtons is true.
        /// </summary>
        private void VirtualKeyboardModule_OnExpandStateChanged(KeyboardMode _)
        {
            PageIndex = 0;
            OnModeChanged();
            OnPropertyChanged(nameof(Rows));

            if (showLedButtons)
            {
                OnPropertyChanged("ExpandedRowsVisibility");
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// A null layout is ignored and the previous rows stay. Each row gets its index within its
        /// set. Re-running the mode handler picks the view and restarts the matching timer for the
        /// new layout.
        /// </summary>
        private void VirtualKeyboardModuleOnLayoutChanged(VirtualKeyboardLayout virtualKeyboardLayout)
        {
            if (virtualKeyboardLayout == null)
                return;

            keyboardLayout = virtualKeyboardLayout;
            expandedRows = virtualKeyboardLayout.Expanded.Select((row, index) => new KeyRowViewModel(this, row, keySynthesizer, index)).ToArray();
            collapsedRows = virtualKeyboardLayout.Collapsed.Select((row, index) => new KeyRowViewModel(this, row, keySynthesizer, index)).ToArray();

            OnModeChanged();
            OnPropertyChanged("ExpandedRowsVisibility");
            OnPropertyChanged(nameof(IsExpanded));
            VirtualKeyboardModuleOnModeChanged(virtualKeyboard.Mode);
        }

        /// <summary>
        /// Only caps, num and scroll lock have properties here; any other key is ignored.
        /// </summary>
        internal void NotifyModifierKeyChanged(VirtualKey key)
        {
            switch (key)
            {
                case VirtualKey.VK_CAPITAL: OnPropertyChanged(nameof(IsCapsLock)); break;
                case VirtualKey.VK_NUMLOCK: OnPropertyChanged(nameof(IsNumLock)); break;
                case VirtualKey.VK_SCROLL: OnPropertyChanged(nameof(IsScrollLock)); break;
            }
        }

        /// <summary>
        /// Listeners run first, so that the lock-key properties are read again after them.
        /// </summary>
        public void TriggerLedStatusCheck()
        {
            LedStatusCheck?.Invoke();
            OnPropertyChanged(nameof(IsCapsLock));
            OnPropertyChanged(nameof(IsNumLock));
            OnPropertyChanged(nameof(IsScrollLock));
        }

        private void VirtualKeyboardModuleOnPlayClickSoundChanged(bool _)
        {
            UpdateSound();
        }

        private void VirtualKeyboardModuleOnClickSoundFilePathChanged(string _)
        {
            UpdateSound();
        }

        private void VirtualKeyboardModuleOnShowLanguageChangerChanged(bool _)
        {
            UpdateLanguageChangerVisibility();
        }

        private void VirtualKeyboardModuleOnShowDockUndockButtonChanged(bool _)
        {
            UpdateDockUndockVisibility();
        }

        private void VirtualKeyboardOnScaleFactorChanged(float? _)
        {
            UpdateScaleFactor();
        }

        private void VirtualKeyboardModuleOnHideWhenCollapsedChanged(bool _)
        {
            UpdateHideWhenCollapsedVisibility();
        }

        /// <summary>
        /// Collapses when expanded and expands otherwise. The two calls pass different first flags.
        /// </summary>
        private void OnToggleExpandState(object _)
        {
            if (virtualKeyboard.IsExpanded)
            {
                virtualKeyboard.Collapse(false, true);
                return;
            }

            virtualKeyboard.Expand(true, true);
        }
    }
}
