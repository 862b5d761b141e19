using System;
using GarmeVan.Common;

namespace GarmeVan.VirtualKeyboard
{
    /// <summary>
    /// State and settings of the on-screen keyboard, each setter raising its Changed event; expand/collapse and
    /// dock/undock; lock keys read from and toggled through the OS keyboard state. The module derives from it and
    /// shows its view in <see cref="OnEnabled"/>.
    /// </summary>
    public abstract class VirtualKeyboardBase : IVirtualKeyboard
    {
        private bool enabled;
        private KeyboardMode mode;
        private VirtualKeyboardLayout layout;
        private bool playClickSound;
        private string clickSoundFilePath;
        private bool autoCollapse;
        private bool autoExpand;
        private float? scaleFactor;
        private bool hideWhenCollapsed;
        private bool showKeyboardLanguageChanger;
        private bool showDockUndockButton;

        protected VirtualKeyboardBase()
        {
        }

        public KeySynthesizer KeySynthesizer { get; } = new KeySynthesizer();

        /// <summary>True when the OS touch keyboard is used instead of this one.</summary>
        protected bool IsSystemTouchKeyboard { get; set; }

        public event Action<string> KeyboardSuggestionLog;

        public event Action KeyboardLanguageChanged;

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled == value)
                    return;
                enabled = value;
                if (value)
                    OnEnabled();
                else
                    OnDisabled();
                EnabledChanged?.Invoke(value);
            }
        }

        public bool IsExpanded { get; private set; }

        public bool IsDocked { get; private set; } = true;

        public KeyboardMode Mode { get => mode; set => Set(ref mode, value, ModeChanged); }

        public VirtualKeyboardLayout Layout { get => layout; set => Set(ref layout, value, LayoutChanged); }

        public bool PlayClickSound { get => playClickSound; set => Set(ref playClickSound, value, PlayClickSoundChanged); }

        public string ClickSoundFilePath { get => clickSoundFilePath; set => Set(ref clickSoundFilePath, value, ClickSoundFilePathChanged); }

        public bool AutoCollapse { get => autoCollapse; set => Set(ref autoCollapse, value, AutoCollapseChanged); }

        public long AutoCollapseTimeoutInSeconds { get; set; }

        public bool AutoExpand { get => autoExpand; set => Set(ref autoExpand, value, AutoExpandChanged); }

        public long AutoExpandTimeoutInSeconds { get; set; }

        public float? ScaleFactor { get => scaleFactor; set => Set(ref scaleFactor, value, ScaleFactorChanged); }

        public bool HideWhenCollapsed { get => hideWhenCollapsed; set => Set(ref hideWhenCollapsed, value, HideWhenCollapsedChanged); }

        public bool ShowKeyboardLanguageChanger { get => showKeyboardLanguageChanger; set => Set(ref showKeyboardLanguageChanger, value, ShowLanguageChangerChanged); }

        public bool ShowDockUndockButton { get => showDockUndockButton; set => Set(ref showDockUndockButton, value, ShowDockUndockButtonChanged); }

        public bool AllowRepeatingKeys { get; set; }

        public float KeyRepeatDelayInSeconds { get; set; }

        public float KeyRepeatIntervalInSeconds { get; set; }

        public bool IsCapsLock { get => IsToggled(VirtualKey.CapsLock); set => SetToggled(VirtualKey.CapsLock, value); }

        public bool IsNumLock { get => IsToggled(VirtualKey.NumLock); set => SetToggled(VirtualKey.NumLock, value); }

        public bool IsScrollLock { get => IsToggled(VirtualKey.Scroll); set => SetToggled(VirtualKey.Scroll, value); }

        public void Expand(bool force, bool userInitiated)
        {
            if (IsExpanded && !force)
                return;
            IsExpanded = true;
            Expanded?.Invoke(Mode);
        }

        public void Collapse(bool force, bool userInitiated)
        {
            if (!IsExpanded && !force)
                return;
            IsExpanded = false;
            Collapsed?.Invoke(Mode);
        }

        public void Dock()
        {
            if (IsDocked)
                return;
            IsDocked = true;
            Docked?.Invoke();
        }

        public void Undock()
        {
            if (!IsDocked)
                return;
            IsDocked = false;
            Undocked?.Invoke();
        }

        public void SynthesizeText(string text)
        {
            KeySynthesizer.Synthesize(text, KeyAction.PressedAndReleased);
        }

        protected virtual void OnEnabled()
        {
        }

        protected virtual void OnDisabled()
        {
        }

        protected void TriggerKeyboardLanguageChanged()
        {
            KeyboardLanguageChanged?.Invoke();
        }

        private static bool IsToggled(VirtualKey key) => (NativeMethods.GetKeyState((int)key) & 1) == 1;

        private void SetToggled(VirtualKey key, bool on)
        {
            if (IsToggled(key) != on)
                KeySynthesizer.Synthesize(new KeyInfo(key, null), KeyAction.PressedAndReleased);
        }

        private static void Set<T>(ref T field, T value, VirtualKeyboardValueChangedEventHandler<T> changed)
        {
            if (Equals(field, value))
                return;
            field = value;
            changed?.Invoke(value);
        }

        public event VirtualKeyboardValueChangedEventHandler<bool> EnabledChanged;
        public event VirtualKeyboardValueChangedEventHandler<KeyboardMode> Expanded;
        public event VirtualKeyboardValueChangedEventHandler<KeyboardMode> Collapsed;
        public event VirtualKeyboardDockStateEventHandler Docked;
        public event VirtualKeyboardDockStateEventHandler Undocked;
        public event VirtualKeyboardValueChangedEventHandler<KeyboardMode> ModeChanged;
        public event VirtualKeyboardValueChangedEventHandler<VirtualKeyboardLayout> LayoutChanged;
        public event VirtualKeyboardValueChangedEventHandler<bool> PlayClickSoundChanged;
        public event VirtualKeyboardValueChangedEventHandler<string> ClickSoundFilePathChanged;
        public event VirtualKeyboardValueChangedEventHandler<bool> AutoCollapseChanged;
        public event VirtualKeyboardValueChangedEventHandler<bool> AutoExpandChanged;
        public event VirtualKeyboardValueChangedEventHandler<float?> ScaleFactorChanged;
        public event VirtualKeyboardValueChangedEventHandler<bool> HideWhenCollapsedChanged;
        public event VirtualKeyboardValueChangedEventHandler<bool> ShowLanguageChangerChanged;
        public event VirtualKeyboardValueChangedEventHandler<bool> ShowDockUndockButtonChanged;
    }
}
