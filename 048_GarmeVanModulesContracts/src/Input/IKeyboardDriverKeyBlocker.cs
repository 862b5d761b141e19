/*
 * Exposes a readable and writable array of forbidden key combinations over RPC.
 */
namespace GarmeVan.Modules.Contracts.Input
{
    using JsonRPC;

    [RPC("garmeVan.io.keyboard.keyboardDriverKeyBlocker")]
    public interface IKeyboardDriverKeyBlocker
    {
        [RPC]
        KeyboardDriverKeyBlockingCombination[] ForbiddenCombos { get; set; }
    }
}
