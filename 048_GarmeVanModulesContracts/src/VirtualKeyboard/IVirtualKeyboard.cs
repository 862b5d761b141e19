/*
 * Extends the same-named virtual keyboard interface from the GarmeVan.VirtualKeyboard namespace,
 * reached through global:: because the names clash. It adds mapping a ushort scan code to a
 * VirtualKey, and loading a layout by name, either synchronously or as a task, or from
 * configuration.
 */
using System.Threading.Tasks;

using JsonRPC;

using GarmeVan.Common;
using GarmeVan.VirtualKeyboard;

namespace GarmeVan.Modules.Contracts.VirtualKeyboard
{
    [RPC("garmeVan.virtualKeyboard")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(VirtualKey))]
    public interface IVirtualKeyboard : global::GarmeVan.VirtualKeyboard.IVirtualKeyboard
    {
        [RPC(CacheType = CacheType.Never)]
        VirtualKey MapScanCodeToVirtualKey(ushort scanCode);

        [RPC(CacheType = CacheType.Never)]
        VirtualKeyboardLayout LoadVirtualKeyboardLayout(string layoutName);

        [RPC(CacheType = CacheType.Never)]
        Task<VirtualKeyboardLayout> LoadVirtualKeyboardLayoutAsync(string layoutName);

        [RPC(CacheType = CacheType.Never)]
        VirtualKeyboardLayout LoadConfiguredVirtualKeyboardLayout();
    }
}
