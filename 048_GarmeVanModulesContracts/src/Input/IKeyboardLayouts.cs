/*
 * Lists the installed keyboard layouts, exposes a default layout and a settable current one, finds
 * a layout by ISO name, and raises Changed with a layout argument.
 */
namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;

    [RPC("garmeVan.io.keyboard.layouts")]
    public interface IKeyboardLayouts
    {
        [RPC]
        event KeyboardLayoutChangedEventHandler Changed;

        [RPC]
        IKeyboardLayout Current { get; set; }

        [RPC(CacheType = CacheType.Immutable)]
        IKeyboardLayout Default { get; }

        [RPC(CacheType = CacheType.Immutable)]
        IKeyboardLayout[] Installed { get; }

        [RPC]
        IKeyboardLayout FindByIsoName(string iso);
    }
}
