/*
 * Exposes hook settings: a writable cursor flag, a read-only print-dialog flag and a native window
 * handle held as nint.
 */
namespace GarmeVan.Modules.Hook
{
    public interface INativeInterProcessHookConfiguration
    {
        bool HideCursor { get; set; }

        bool HookPrintDialogs { get; }

        nint CommunicationTargetWindowHandle { get; }
    }
}
