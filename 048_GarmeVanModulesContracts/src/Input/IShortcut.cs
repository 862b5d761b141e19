/*
 * Named, lifetime-aware keyboard shortcut that exposes both a key filter and a key array along
 * with an Immutable IsAdvanced flag; Activated hands a shortcut to its handler, and Remove drops
 * it.
 */
namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;

    [RPC("garmeVan.io.keyboard.shortcut")]
    public interface IShortcut
        : IRPCLifeTimeAwareInstance
    {
        [RPC(CacheType = CacheType.Immutable)]
        string Name { get; }

        [RPC(CacheType = CacheType.Immutable)]
        bool IsAdvanced { get; }

        [RPC]
        BaseKeyFilter KeyFilter { get; }

        [RPC]
        VirtualKeyFilter[] Keys { get; }

        [RPC]
        event ShortcutActivatedEventHandler Activated;

        [RPC]
        void Remove();
    }

    public delegate void ShortcutActivatedEventHandler(IShortcut shortcut);
}
