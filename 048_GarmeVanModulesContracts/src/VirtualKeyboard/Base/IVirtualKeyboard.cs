using JsonRPC;

namespace GarmeVan.VirtualKeyboard
{
    public delegate void VirtualKeyboardValueChangedEventHandler<T>(T newValue);

    public delegate void VirtualKeyboardDockStateEventHandler();

    /// <summary>The on-screen keyboard: its state, its settings and the events that tell of their changes.</summary>
    public interface IVirtualKeyboard
    {
        [RPC] bool Enabled { get; set; }
        [RPC] bool IsExpanded { get; }
        [RPC] bool IsDocked { get; }
        [RPC] KeyboardMode Mode { get; set; }
        [RPC(CacheType = CacheType.Never)] VirtualKeyboardLayout Layout { get; set; }
        [RPC] bool PlayClickSound { get; set; }
        [RPC] string ClickSoundFilePath { get; set; }
        [RPC] bool AutoCollapse { get; set; }
        [RPC] long AutoCollapseTimeoutInSeconds { get; set; }
        [RPC] bool AutoExpand { get; set; }
        [RPC] long AutoExpandTimeoutInSeconds { get; set; }
        [RPC] float? ScaleFactor { get; set; }
        [RPC] bool HideWhenCollapsed { get; set; }
        [RPC] bool ShowKeyboardLanguageChanger { get; set; }
        [RPC] bool ShowDockUndockButton { get; set; }
        [RPC] bool AllowRepeatingKeys { get; set; }
        [RPC] float KeyRepeatDelayInSeconds { get; set; }
        [RPC] float KeyRepeatIntervalInSeconds { get; set; }
        [RPC] bool IsCapsLock { get; set; }
        [RPC] bool IsNumLock { get; set; }
        [RPC] bool IsScrollLock { get; set; }

        [RPC] void Expand(bool force, bool userInitiated);
        [RPC] void Collapse(bool force, bool userInitiated);
        [RPC] void Dock();
        [RPC] void Undock();
        [RPC] void SynthesizeText(string text);

        [RPC] event VirtualKeyboardValueChangedEventHandler<bool> EnabledChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<KeyboardMode> Expanded;
        [RPC] event VirtualKeyboardValueChangedEventHandler<KeyboardMode> Collapsed;
        [RPC] event VirtualKeyboardDockStateEventHandler Docked;
        [RPC] event VirtualKeyboardDockStateEventHandler Undocked;
        [RPC] event VirtualKeyboardValueChangedEventHandler<KeyboardMode> ModeChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<VirtualKeyboardLayout> LayoutChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<bool> PlayClickSoundChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<string> ClickSoundFilePathChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<bool> AutoCollapseChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<bool> AutoExpandChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<float?> ScaleFactorChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<bool> HideWhenCollapsedChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<bool> ShowLanguageChangerChanged;
        [RPC] event VirtualKeyboardValueChangedEventHandler<bool> ShowDockUndockButtonChanged;
    }
}
