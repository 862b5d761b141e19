/*
 * View model for one key on the on-screen keyboard. It finds the key's KeyInfo in the owner's
 * KeyMap by the layout definition's scan code or virtual-key code. From that info and the owner's
 * modifier, lock, mode, page and view state it derives the key's visibility, grid placement,
 * captions, caption opacities and accessible label. It turns the bound key-down, key-up and
 * double-click commands into synthesized keystrokes, modifier lock changes or mode/page/view
 * jumps. Modifier lock state is kept on the shared owner, and auto-repeat runs on a
 * System.Timers.Timer that is started on key-down and disposed on key-up.
 */
using GarmeVan.Common;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.VirtualKeyboard;
using GarmeVan.WPF.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using Vanara.PInvoke;

namespace GarmeVan.Modules.VirtualKeyboard.Ui.ViewModels
{
    public partial class KeyViewModel : ViewModelBase
    {
        private readonly VirtualKeyboardLayout.KeyLayoutDefinition keyLayoutDefinition;
        private readonly KeyRowViewModel keyRowViewModel;
        private readonly KeySynthesizer keySynthesizer;
        /// <summary>
        /// Set by a double click so that the key-up which follows it is swallowed instead of
        /// toggling the modifier lock again.
        /// </summary>
        private bool doubleClicking;
        /// <summary>
        /// True while this modifier is held down by the synthesizer because its lock state left
        /// None; cleared whenever a release is synthesized.
        /// </summary>
        private bool disableLedStatus;
        private KeyInfo keyInfo;
        private SimpleCommand keyDoubleClickCommand;
        private SimpleCommand keyDownClickCommand;
        private SimpleCommand keyClickCommand;
        /// <summary>
        /// Repeat timer, non-null only between the key-down and key-up of a repeating key; it is
        /// read and written under lock(this).
        /// </summary>
        private System.Timers.Timer timer;
        private readonly VirtualKeyboardViewModel owner;
        private string customIconFileSource;

        /// <summary>
        /// Subscribes to the owner and localization events, then loads the key info, so all fields
        /// must be assigned before UploadKeyInformation runs.
        /// </summary>
        public KeyViewModel( KeySynthesizer keySynthesizer, VirtualKeyboardViewModel owner, VirtualKeyboardLayout.KeyLayoutDefinition keyLayoutDefinition, KeyRowViewModel keyRowViewModel )
        {
            this.keyRowViewModel = keyRowViewModel;
            this.keySynthesizer = keySynthesizer;
            this.owner = owner;
            owner.PropertyChanged +=Owner_PropertyChanged;
            this.keyLayoutDefinition = keyLayoutDefinition;
            Owner.localization.LanguageChanged += LanguageChanged;
            // Resolves keyInfo and the icon path from the owner's current KeyMap and raises a
            // notification for every property.
            UploadKeyInformation();
        }

        /// <summary>
        /// Only the accessible label depends on the UI language, so it is the only property
        /// re-raised here.
        /// </summary>
        private void LanguageChanged( string newLanguage )
        {
            OnPropertyChanged( nameof( AriaLabel ) );
        }

        private VirtualKeyboardViewModel Owner => owner;

        /// <summary>
        /// Collapsed when the row is collapsed or the key is not relevant to the owner's current
        /// view, mode and page. That removes the key from the grid and from ColumnIndex counting.
        /// Hidden keeps the cell but draws nothing when the key has no caption at all.
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                if( keyRowViewModel.Visibility == Visibility.Collapsed || this.keyLayoutDefinition.IsRelevant( Owner.View, Owner.Mode, Owner.PageIndex ) == false )
                    return Visibility.Collapsed;
                if( this.Text == null && this.NormalText == null && this.ShiftText == null && AltGrShiftText == null && AltGrText == null )
                    return Visibility.Hidden;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Hidden and collapsed keys both count as disabled.
        /// </summary>
        public bool Enabled
        {
            get { return this.Visibility == Visibility.Visible; }
        }

        /// <summary>
        /// DisplayUpperCase suppresses every secondary caption, as the two properties below also
        /// do.
        /// </summary>
        public Visibility ShiftTextVisibility
        {
            get
            {
                if( ShiftText != null && this.keyLayoutDefinition.HideShiftCase == false && this.keyLayoutDefinition.DisplayUpperCase == false )
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }
        public Visibility AltGrTextVisibility
        {
            get
            {
                if( this.AltGrText != null && this.keyLayoutDefinition.HideAltCase == false && this.keyLayoutDefinition.DisplayUpperCase == false )
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        public Visibility AltGrShiftTextVisibility
        {
            get
            {
                if( this.AltGrShiftText != null && this.keyLayoutDefinition.HideAltShiftCase == false && this.keyLayoutDefinition.DisplayUpperCase == false )
                    return Visibility.Visible;
                return Visibility.Hidden;
            }
        }

        /// <summary>
        /// A key with a single Text caption uses the simple template; a key without one uses the
        /// multi-caption template. A custom icon replaces both.
        /// </summary>
        public Visibility SimpleTextVisibility
        {
            get
            {
                if( this.HasCustomIcon == false && this.Text != null )
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility ComplexTextVisibility
        {
            get
            {
                if( this.HasCustomIcon == false && this.Text == null )
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        public Visibility CustomIconVisibility
        {
            get
            {
                if( HasCustomIcon )
                    return Visibility.Visible;
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shown only when keyInfo exists and reports its LED as on; a null keyInfo gives
        /// Collapsed.
        /// </summary>
        public Visibility LedStatusVisibility
        {
            get
            {
                if( keyInfo?.IsLedIndicatorOn != true )
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Selects which caption of the key is currently active, and therefore which caption is
        /// drawn at full opacity and read in the label.
        /// </summary>
        private enum KeyTextVariant
        {
            Normal,
            NoNumLock,
            Shift,
            AltGr,
            ShiftAltGr
        }

        /// <summary>
        /// The checks run in priority order. Example: a letter key with NormalText "a" and
        /// CapsLockText "A" counts as a letter; with CapsLock on and Shift pressed, IsCapsLock
        /// equals IsShiftPressed, so Normal is chosen. With CapsLock on alone, Shift is chosen. A
        /// key whose CapsLockText equals NormalText is not a letter, so only Shift selects its
        /// shifted caption.
        /// </summary>
        private KeyTextVariant GetTextVariant()
        {
            // A key with a navigation symbol switches to it when Shift is pressed or NumLock is
            // off, ahead of every AltGr case.
            if( NoNumLockSymbol != null && ( Owner.IsShiftPressed || Owner.IsNumLock == false ) )
                return KeyTextVariant.NoNumLock;

            if( Owner.IsShiftPressed && Owner.IsAltGrPressed )
                return KeyTextVariant.ShiftAltGr;

            if( Owner.IsAltGrPressed )
                return KeyTextVariant.AltGr;

            bool isLetter = CapsLockText != NormalText;
            if( isLetter == false && Owner.IsShiftPressed )
                return KeyTextVariant.Shift;

            if( isLetter == true && Owner.IsCapsLock != Owner.IsShiftPressed )
                return KeyTextVariant.Shift;

            return KeyTextVariant.Normal;
        }

        /// <summary>
        /// Each caption is drawn at full opacity when its variant is active and dimmed to 0.3
        /// otherwise.
        /// </summary>
        public double ShiftTextOpacity
        {
            get { return GetTextVariant() == KeyTextVariant.Shift ? 1.0 : 0.3; }
        }

        public double AltGrShiftTextOpacity
        {
            get { return GetTextVariant() == KeyTextVariant.ShiftAltGr ? 1.0 : 0.3; }
        }

        public double AltGrTextOpacity
        {
            get { return GetTextVariant() == KeyTextVariant.AltGr ? 1.0 : 0.3; }
        }

        public double NormalTextOpacity
        {
            get { return GetTextVariant() == KeyTextVariant.Normal ? 1.0 : 0.3; }
        }

        /// <summary>
        /// An explicit layout Label wins over layout Text, which wins over the mapped symbol; null
        /// when none of them is set.
        /// </summary>
        public string Text
        {
            get
            {
                return this.keyLayoutDefinition.Label ?? this.keyLayoutDefinition.Text ?? keyInfo?.Symbol;
            }
        }

        public string NormalText
        {
            get
            {
                return keyInfo?.BaseLabel;
            }
        }

        public string CapsLockText
        {
            get
            {
                return keyInfo?.CapsLockLabel;
            }
        }

        /// <summary>
        /// Falls back to the NoNumLock symbol so that such keys show their alternate caption in the
        /// shift slot.
        /// </summary>
        public string ShiftText
        {
            get
            {
                return keyInfo?.ShiftLabel ?? keyInfo?.NoNumLockSymbol;
            }
        }

        public string AltGrShiftText
        {
            get
            {
                return keyInfo?.ShiftAltGrLabel;
            }
        }

        public string AltGrText
        {
            get
            {
                return keyInfo?.AltGrLabel;
            }
        }

        public string NoNumLockSymbol
        {
            get
            {
                return keyInfo?.NoNumLockSymbol;
            }
        }

        /// <summary>
        /// True when this key is one of the tracked modifiers and the owner reports that modifier
        /// as pressed.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                if( ( IsAltKey() && Owner.IsAltPressed ) ||
                    ( IsAltGrKey() && Owner.IsAltGrPressed ) ||
                    ( IsShiftKey() && Owner.IsShiftPressed ) ||
                    ( IsControlKey() && Owner.IsCtrlPressed ) ||
                    ( IsWinKey() && Owner.IsWinPressed ) ||
                    ( IsAppsKey() && Owner.IsAppsPressed ) )
                    return true;
                return false;
            }
        }

        public bool HasCustomIcon
        {
            get { return string.IsNullOrEmpty( CustomIconFileSource ) == false; }
        }

        public string CustomIconFileSource
        {
            get { return customIconFileSource; }
            private set { customIconFileSource = value; }
        }

        /// <summary>
        /// WpfWidth is preferred over Width, and the value is truncated toward zero. For example
        /// 2.25 gives 2, and 0.5 truncates to 0, so it becomes 1. A null width also gives a span of
        /// 1.
        /// </summary>
        public int ColumnSpan
        {
            get
            {
                float? width = this.keyLayoutDefinition.WpfWidth ?? this.keyLayoutDefinition.Width;
                if( width == null || (int)width.Value == 0 )
                    return 1;
                return (int)width;
            }
        }

        public int RowSpan
        {
            get
            {
                if( this.keyLayoutDefinition.Height == null || (int)this.keyLayoutDefinition.Height.Value == 0 )
                    return 1;
                return (int)this.keyLayoutDefinition.Height;
            }
        }

        /// <summary>
        /// Layout units are scaled to 64 device-independent pixels each.
        /// </summary>
        public double Width
        {
            get { return this.keyLayoutDefinition.GetWpfWidth() * 64; }
        }

        /// <summary>
        /// A null height counts as one unit, giving 64.
        /// </summary>
        public double Height
        {
            get { return ( this.keyLayoutDefinition.Height ?? 1.0f ) * 64; }
        }

        public int RowIndex
        {
            get { return this.keyRowViewModel.RowIndex; }
        }

        /// <summary>
        /// Builds the accessible name by priority: jump-to-mode, jump-to-view and jump-to-page keys
        /// first, then symbol keys by virtual-key name, and otherwise the currently active caption.
        /// The result is localized and never null.
        /// </summary>
        public string AriaLabel
        {
            get
            {
                string label = Text;
                VirtualKey vk;
                string act, vkNameString;
                KeyTextVariant displayMode;
                string vkLabel;
                if( keyLayoutDefinition.JumpToMode.HasValue )
                {
                    // Looks up a localized name for the target mode and falls back to the enum's
                    // name when the lookup returns null.
                    string modeLabel = Owner.localization.GetString( $"Keyboard:Mode:{ keyLayoutDefinition.JumpToMode.Value }", null );
                    if( modeLabel == null )
                    {
                        modeLabel = keyLayoutDefinition.JumpToMode.Value.ToString();
                    }

                    label = Owner.localization.GetString( "Keyboard:JumpToMode" ).Replace( "[label]", modeLabel );
                }
                else if( string.IsNullOrEmpty( keyLayoutDefinition.JumpToView ) == false )
                {
                    label = Owner.localization.GetString( "Keyboard:JumpToView" ).Replace( "[label]", keyLayoutDefinition.JumpToView );
                }
                else if( keyLayoutDefinition.JumpToPageIndex.HasValue )
                {
                    string labelTemplate = Owner.localization.GetString( "Keyboard:JumpToPage" );
                    string placeHolder = "[label]";
                    int jumpToPageIndex = keyLayoutDefinition.JumpToPageIndex.Value;
                    // The page number is inserted as given, so a JumpToPageIndex of 2 reads with
                    // "2" in place of [label].
                    label = labelTemplate.Replace( placeHolder, jumpToPageIndex.ToString() );
                }
                else if( keyInfo?.IsSymbol == true )
                {
                    // The virtual key comes from the layout code when present. Otherwise the scan
                    // code is mapped through the owner's current keyboard layout; a result equal
                    // to the default value means no mapping was found.
                    vk = default( VirtualKey );
                    if( keyLayoutDefinition.VirtualKeyCode.HasValue )
                        vk = (VirtualKey)keyLayoutDefinition.VirtualKeyCode.Value;
                    else if( keyLayoutDefinition.ScanCode.HasValue )
                        vk = (VirtualKey)User32.MapVirtualKeyEx( (uint)keyLayoutDefinition.ScanCode.Value, User32.MAPVK.MAPVK_VSC_TO_VK, Owner.CurrentKeyboardLayout.Handle );

                    if( vk != default( VirtualKey ) )
                    {
                        act = vk.ToString();
                        // VirtualKey names that start with "key" followed by a digit are used
                        // as-is. Any other name is looked up case-insensitively as "Keyboard:VK_"
                        // plus the name, and the previous label is kept when the lookup returns
                        // null.
                        if( act.ToLowerInvariant().StartsWith( "key" ) && act.Length > 3 && char.IsDigit( act[3] ) )
                            label = act;
                        else
                        {
                            vkNameString = "Keyboard:VK_" + act;
                            label = Owner.localization.GetString( vkNameString, new GetStringOptions() { IgnoreCase = true } ) ?? label;
                        }
                    }
                }
                else
                {
                    // With keyInfo present, the layout text is dropped and the caption is picked
                    // from the active variant. Without keyInfo, Text is used unless it is empty.
                    label = keyInfo != null ? null : Text;
                    if( label == null || label.Length == 0 )
                    {
                        displayMode = GetTextVariant();
                        switch( displayMode )
                        {
                            case KeyTextVariant.Normal: label = NormalText; break;
                            case KeyTextVariant.NoNumLock:
                                {
                                    // NoNumLock is chosen only when NoNumLockSymbol is non-null,
                                    // which requires keyInfo, so keyInfo is non-null here.
                                    act = keyInfo.VirtualKey.ToString();
                                    vkNameString = $"Keyboard:{ act }";
                                    // A missing entry is not logged, and the shifted caption is
                                    // used instead.
                                    label = Owner.localization.GetString( vkNameString, new GetStringOptions()
                                    {
                                        IgnoreCase = true,
                                        LogWhenNotFound = false
                                    } ) ?? ShiftText;
                                    break;
                                }
                            case KeyTextVariant.Shift: label = ShiftText; break;
                            case KeyTextVariant.AltGr: label = AltGrText; break;
                            case KeyTextVariant.ShiftAltGr: label = AltGrShiftText; break;
                        }

                        // A single letter is wrapped in the upper- or lower-case letter template.
                        // For example "a" uses the LowerLetter template with [label] replaced by
                        // "a".
                        if( label != null && label.Length == 1 && char.IsLetter( label[0] ) )
                        {
                            vkLabel = Owner.localization.GetString(string.Concat("Keyboard:VK_", char.IsUpper(label[0]) ? "UpperLetter" : "LowerLetter"));
                            label = vkLabel.Replace("[label]", label);
                        }
                    }
                }

                // Replaces CLDR symbols for the current language and trims the result; a null
                // label stays null.
                label = label == null ? null : Owner.localization.ReplaceCldrSymbols( label, Owner.localization.CurrentLanguage ).Trim();
                // A locked or LED-lit key that still has no label gets a fallback text built from
                // resolved strings.
                if( ( LedStatusVisibility == Visibility.Visible || IsLocked == true ) )
                    label = label ?? StringResolver.GetString( -1889615751 ) + Owner.localization.GetString( StringResolver.GetString( -1889645904 ) );

                return label ?? string.Empty;
            }
        }

        /// <summary>
        /// Adds up the spans of the earlier keys in the row, skipping collapsed ones but counting
        /// hidden ones. For example, preceding keys with spans 2 (visible), 1 (collapsed) and 1
        /// (hidden) give 3. The loop walks the row on every read.
        /// </summary>
        public int ColumnIndex
        {
            get
            {
                int index = 0;
                foreach( KeyViewModel key in this.keyRowViewModel.Keys )
                {
                    if( key == this )
                        break;

                    if( key.Visibility != Visibility.Collapsed )
                        index += key.ColumnSpan;
                }

                return index;
            }
        }

        /// <summary>
        /// Created lazily and cached; key-down starts the press path.
        /// </summary>
        public SimpleCommand KeyDownCommand
        {
            get
            {
                return this.keyDownClickCommand ?? (this.keyDownClickCommand = new SimpleCommand( a =>
                {
                    HandleKey( true, false );
                } ));
            }
        }

        public SimpleCommand KeyUpCommand
        {
            get
            {
                return this.keyClickCommand ?? (this.keyClickCommand = new SimpleCommand( OnKeyUp ));
            }
        }

        /// <summary>
        /// A double click is handled as a non-start event with doubleClick set, so it can lock a
        /// modifier permanently.
        /// </summary>
        public SimpleCommand KeyDoubleCommand
        {
            get
            {
                return this.keyDoubleClickCommand ?? (this.keyDoubleClickCommand = new SimpleCommand( a =>
                {
                    HandleKey( false, true );
                } ));
            }
        }

        /// <summary>
        /// A key is a jump key when any one of mode, page index or non-empty view is set.
        /// </summary>
        private bool IsJumpKey()
        {
            if( keyLayoutDefinition.JumpToMode.HasValue == false &&
                keyLayoutDefinition.JumpToPageIndex.HasValue == false &&
                string.IsNullOrEmpty( keyLayoutDefinition.JumpToView ) == true )
                return false;
            return true;
        }

        /// <summary>
        /// Returns false when keyInfo is null, so IsVirtualKey is never reached without key info.
        /// </summary>
        private bool IsAnyVirtualKey( VirtualKey[] vks )
        {
            if( keyInfo == null )
                return false;

            return vks.Any( IsVirtualKey );
        }

        /// <summary>
        /// The scan code takes precedence over the virtual-key code. When the map has no matching
        /// entry, a bare KeyInfo is built from the code alone, and a definition with neither code
        /// gets null.
        /// </summary>
        private void UploadKeyInformation()
        {
            if( keyLayoutDefinition.ScanCode.HasValue == true )
            {
                keyInfo = owner.KeyMap.FirstOrDefault( MatchesScanCode ) ?? new KeyInfo( (ushort)keyLayoutDefinition.ScanCode, null );
            }
            else if( keyLayoutDefinition.VirtualKeyCode.HasValue == true )
            {
                keyInfo = owner.KeyMap.FirstOrDefault( MatchesVirtualKeyCode ) ?? new KeyInfo( (VirtualKey)keyLayoutDefinition.VirtualKeyCode, null );
            }
            else
            {
                this.keyInfo = null;
            }

            UploadCustomIconFileSource();
            // An empty property name tells WPF bindings that every property of this object may
            // have changed.
            OnPropertyChanged( string.Empty );
        }

        /// <summary>
        /// Modifier keys get fixed icons, with AltGr sharing the alt icon. Other keys try their
        /// lower-cased symbol and then the virtual-key name without the "VK_" prefix. The path ends
        /// up null when no matching file exists.
        /// </summary>
        private void UploadCustomIconFileSource()
        {
            if( keyInfo != null )
            {
                if( IsShiftKey() )
                    CustomIconFileSource = ResolveIconPath( "shift-white" );
                else if( IsAltKey() )
                    CustomIconFileSource = ResolveIconPath( "alt-white" );
                else if( IsAltGrKey() )
                    CustomIconFileSource = ResolveIconPath( "alt-white" );
                else if( IsControlKey() )
                    CustomIconFileSource = ResolveIconPath( "ctrl-white" );
                else if( IsWinKey() )
                    CustomIconFileSource = ResolveIconPath( "win-white" );
                else
                    CustomIconFileSource = ResolveIconPath( keyInfo.Symbol?.ToLower() ?? string.Empty )
                        ?? ResolveIconPath( keyInfo.VirtualKey.ToString().Replace( "VK_", string.Empty ) ?? string.Empty );
            }
            else
            {
                this.CustomIconFileSource = null;
            }
        }

        /// <summary>
        /// Reacts to three groups of owner changes: modifier or NumLock state refreshes captions
        /// and labels; mode, page or view refreshes visibility; and a new KeyMap reloads the key
        /// info.
        /// </summary>
        private void Owner_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            if( HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.IsShiftPressed ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.IsAltPressed ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.IsAltGrPressed ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.IsCtrlPressed ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.IsWinPressed ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.IsAppsPressed ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.IsNumLock ) ) )
            {
                // If this modifier was pressed by its lock and the owner's lock state has since
                // gone back to None, the held key is released so it does not stay down.
                if( disableLedStatus == true && ( IsShiftKey() || IsAltKey() || IsAltGrKey() || IsControlKey() || IsWinKey() || IsAppsKey() ) )
                {
                    if( ( owner.ShiftLockState == ModifierLockState.None && IsShiftKey() ) ||
                        ( owner.AltLockState == ModifierLockState.None && IsAltKey() ) ||
                        ( owner.AltGrLockState == ModifierLockState.None && IsAltGrKey() ) ||
                        ( owner.CtrlLockState == ModifierLockState.None && IsControlKey() ) ||
                        ( owner.WinLockState == ModifierLockState.None && IsWinKey() ) ||
                        ( owner.AppsLockState == ModifierLockState.None && IsAppsKey() ) )
                    {
                        disableLedStatus = false;
                        keySynthesizer.Synthesize( keyInfo, KeyAction.Released );
                    }
                }

                // Re-raises caption-related property notifications whose names are resolved at
                // runtime.
                OnPropertyChanged( StringResolver.GetString( -1889642903 ) );
                OnPropertyChanged( StringResolver.GetString( -1889645740 ) );
                OnPropertyChanged( StringResolver.GetString( -1889645661 ) );
                OnPropertyChanged( StringResolver.GetString( -1889645689 ) );
                OnPropertyChanged( StringResolver.GetString( -1889645586 ) );
                OnPropertyChanged( nameof( LedStatusVisibility ) );
                OnPropertyChanged( nameof( AriaLabel ) );
            }

            if( HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.Mode ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.PageIndex ) ) ||
                HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.View ) ) )
            {
                OnPropertyChanged( nameof( Visibility ) );
                OnPropertyChanged( nameof( Enabled ) );
                OnPropertyChanged( nameof( IsLocked ) );
            }

            if( HasPropertyChanged( e, nameof( VirtualKeyboardViewModel.KeyMap ) ) )
            {
                UploadKeyInformation();
            }
        }

        /// <summary>
        /// Common entry for the three commands: start is true on key-down and false on key-up or
        /// double click.
        /// </summary>
        private void HandleKey( bool start, bool doubleClick )
        {
            if( start )
            {
                // Any pending click sound is stopped as soon as a key goes down.
                owner.StopClickSound();
            }

            // Jumps run on release or double click only, never on key-down.
            if( IsJumpKey() == true && start == false )
            {
                ApplyJump();
            }

            // Keys with layout text type that text and return early, skipping all keyInfo
            // handling.
            if( string.IsNullOrEmpty( keyLayoutDefinition.Text ) == false )
            {
                HandleTextKey( start );
                return;
            }

            if( keyInfo != null )
            {
                if( keyInfo.IsModifier )
                {
                    HandleModifierKey( start, doubleClick );
                }
                else if( IsToggleKey() == false )
                {
                    HandleRegularKey( start );
                }
                else
                {
                    if( start )
                        keySynthesizer.Synthesize( keyInfo, KeyAction.PressedAndReleased );
                }

                if( keyInfo.HasLedIndicator )
                    OnPropertyChanged( nameof( LedStatusVisibility ) );

                // The owner is told about the key on every down and up event, whatever kind of key
                // it is.
                owner.NotifyModifierKeyChanged( keyInfo.VirtualKey );
            }
        }

        /// <summary>
        /// Trace with repeat on: key-down starts the timer and sends Pressed. Each tick calls
        /// DoKeyPressed, which re-enters here; HandleKeyRepeat returns because the timer exists,
        /// and Pressed is sent again. Key-up stops the timer, sends Released and clears single-shot
        /// modifiers.
        /// </summary>
        private void HandleRegularKey( bool start )
        {
            HandleKeyRepeat( start, DoKeyPressed );
            keySynthesizer.Synthesize( keyInfo, start ? KeyAction.Pressed : KeyAction.Released );

            if( start == false )
            {
                owner.ResetSingleModifiers();
            }
        }

        /// <summary>
        /// Does nothing when repeating is turned off. The first tick fires after the repeat delay
        /// and later ticks after the interval. For example, 0.5 s and 0.05 s give a tick at 500 ms
        /// and then every 50 ms. Without a SynchronizingObject, Elapsed runs on a thread-pool
        /// thread.
        /// </summary>
        private void HandleKeyRepeat( bool start, Action repeatAction )
        {
            RepeatState handler = new RepeatState();
            handler.repeatAction = repeatAction;
            if( ( (IVirtualKeyboard)owner.virtualKeyboard ).AllowRepeatingKeys == false )
                return;

            lock( this )
            {
                if( start )
                {
                    // A second key-down while the timer is running does not start another timer.
                    if( timer != null )
                        return;

                    float initialDelayTimeInMilliseconds = ( (IVirtualKeyboard)owner.virtualKeyboard ).KeyRepeatDelayInSeconds * 1000f;
                    handler.intervalInMilliseconds = ( (IVirtualKeyboard)owner.virtualKeyboard ).KeyRepeatIntervalInSeconds * 1000f;
                    handler.timer = timer = new System.Timers.Timer()
                    {
                        Interval = initialDelayTimeInMilliseconds,
                        AutoReset = true
                    };

                    handler.timer.Elapsed += handler.OnRepeatTick;
                    handler.timer.Start();
                }
                else
                {
                    if( timer == null )
                        return;

                    timer.Stop();
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        /// <summary>
        /// A plain release toggles the lock: None becomes Single, and Single or Permanent becomes
        /// None. A double click sets Permanent, and the release that follows it is swallowed.
        /// </summary>
        private void HandleModifierKey( bool start, bool doubleClick )
        {
            if( doubleClick )
            {
                SetModifierLockState( ModifierLockState.Permanent );
                doubleClicking = true;
            }
            else if( doubleClicking && !start )
            {
                doubleClicking = false;
            }
            else if( !start )
            {
                ModifierLockState newState = (GetModifierLockState() != ModifierLockState.None ? ModifierLockState.None : ModifierLockState.Single);
                SetModifierLockState( newState );
            }
        }

        /// <summary>
        /// Throws when this key is not one of the six tracked modifiers.
        /// </summary>
        private ModifierLockState GetModifierLockState()
        {
            if( IsShiftKey() )
                return owner.ShiftLockState;
            else if( IsAltKey() )
                return owner.AltLockState;
            else if( IsAltGrKey() )
                return owner.AltGrLockState;
            else if( IsControlKey() )
                return owner.CtrlLockState;
            else if( IsWinKey() )
                return owner.WinLockState;
            else if( IsAppsKey() )
                return owner.AppsLockState;

            throw new InvalidOperationException( "Specified key is not a modifier key." );
        }

        /// <summary>
        /// The owner's state is written first. A press is synthesized only on a change away from
        /// None and a release only on a change to None, so Single to Permanent sends nothing.
        /// </summary>
        private void SetModifierLockState( ModifierLockState value )
        {
            ModifierLockState oldState = GetModifierLockState();
            if( IsShiftKey() )
                owner.ShiftLockState = value;
            else if( IsAltKey() )
                owner.AltLockState = value;
            else if( IsAltGrKey() )
                owner.AltGrLockState = value;
            else if( IsControlKey() )
                owner.CtrlLockState = value;
            else if( IsWinKey() )
                owner.WinLockState = value;
            else if( IsAppsKey() )
                owner.AppsLockState = value;
            else
                throw new InvalidOperationException( "Specified key is not a modifier key." );

            if( value == ModifierLockState.None && oldState != ModifierLockState.None)
            {
                disableLedStatus = false;
                keySynthesizer.Synthesize( keyInfo, KeyAction.Released );
            }
            else if( value != ModifierLockState.None && oldState == ModifierLockState.None)
            {
                disableLedStatus = true;
                keySynthesizer.Synthesize( keyInfo, KeyAction.Pressed );
            }
        }

        /// <summary>
        /// Each key-down or repeat tick sends the whole layout text as one press-and-release.
        /// </summary>
        private void HandleTextKey( bool start )
        {
            HandleKeyRepeat( start, DoUnicodeCharacter );
            if( start )
                keySynthesizer.Synthesize( keyLayoutDefinition.Text, KeyAction.PressedAndReleased );
        }

        /// <summary>
        /// Checks mode, then page index, then view, and applies only the first one that is set.
        /// </summary>
        private void ApplyJump()
        {
            if( keyLayoutDefinition.JumpToMode.HasValue )
            {
                owner.Mode = keyLayoutDefinition.JumpToMode.Value;
            }
            else if( keyLayoutDefinition.JumpToPageIndex.HasValue )
            {
                owner.PageIndex = keyLayoutDefinition.JumpToPageIndex.Value;
            }
            else if( string.IsNullOrEmpty( keyLayoutDefinition.JumpToView ) == false )
            {
                owner.View = keyLayoutDefinition.JumpToView;
            }
        }

        private void OnKeyUp( object parameter )
        {
            HandleKey( false, false );
        }

        /// <summary>
        /// Assumes keyInfo is non-null; IsAnyVirtualKey checks that before calling it.
        /// </summary>
        private bool IsVirtualKey( VirtualKey vk )
        {
            return keyInfo.VirtualKey == vk;
        }

        /// <summary>
        /// The parameter is a KeyMap entry and hides the keyInfo field. The lifted comparison is
        /// false when the layout has no scan code.
        /// </summary>
        private bool MatchesScanCode( KeyInfo keyInfo )
        {
            return keyInfo.ScanCode == keyLayoutDefinition.ScanCode;
        }

        private bool MatchesVirtualKeyCode( KeyInfo keyInfo )
        {
            return (int)keyInfo.VirtualKey == keyLayoutDefinition.VirtualKeyCode;
        }

        /// <summary>
        /// Builds a path relative to the current working directory, so the result depends on where
        /// the process was started. Returns null when no file exists there.
        /// </summary>
        internal static string ResolveIconPath( string keyName )
        {
            string fileName = @"GarmeVan/VirtualKeyboard/KeyIcons/" + keyName + ".svg";
            if( File.Exists( fileName ) )
                return fileName;
            return null;
        }

        private void DoKeyPressed()
        {
            HandleRegularKey( true );
        }

        private void DoUnicodeCharacter()
        {
            HandleTextKey( true );
        }

        /// <summary>
        /// One instance exists per repeat run. It keeps the timer so that the first tick can switch
        /// from the initial delay to the repeat interval.
        /// </summary>
        private sealed class RepeatState
        {
            public Action repeatAction;
            public System.Timers.Timer timer;
            public float intervalInMilliseconds;

            internal void OnRepeatTick( object sender, System.Timers.ElapsedEventArgs e )
            {
                // Every tick after the first one uses the repeat interval instead of the initial
                // delay.
                timer.Interval = intervalInMilliseconds;
                repeatAction();
            }
        }
    }
}
