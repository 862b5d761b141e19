/*
 * One keyboard layout as an RPC instance: its language names and display text use the Immutable
 * cache type, while IsActive, Activate and the Activated and Deactivated events track whether this
 * layout is in use.
 */
namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;

    [RPC("garmeVan.io.keyboard.layout")]
    public interface IKeyboardLayout
        : IRPCInstance
    {
        [RPC(CacheType = CacheType.Immutable)]
        string TwoLetterISOLanguageName { get; }

        [RPC(CacheType = CacheType.Immutable)]
        string ThreeLetterISOLanguageName { get; }

        [RPC(CacheType = CacheType.Immutable)]
        string DisplayText { get; }

        [RPC(CacheType = CacheType.Immutable)]
        string NativeName { get; }

        [RPC]
        bool IsActive { get; }

        /// <summary>
        /// KeyboardLayoutId and the native-sized Handle carry no RPC attribute.
        /// </summary>
        int KeyboardLayoutId { get; }

        nint Handle { get; }

        [RPC]
        void Activate();

        [RPC]
        event KeyboardLayoutChangedEventHandler Activated;

        [RPC]
        event KeyboardLayoutChangedEventHandler Deactivated;
    }

    public delegate void KeyboardLayoutChangedEventHandler(IKeyboardLayout layout);
}
