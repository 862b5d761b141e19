/*
 * While started, window animations are turned off through NativeMethods.SetWindowAnimations. They
 * are turned back on when stopped, whatever the setting was before start.
 */
using NativeWin32;
using System.Threading.Tasks;
using GarmeVan.Common.Module;

namespace GarmeVan.Shell.Protectors
{
    public sealed class DisableWindowAnimations : Protector
    {
        protected override Task OnStart()
        {
            NativeMethods.SetWindowAnimations(false);
            return Task.CompletedTask;
        }

        protected override Task OnStop()
        {
            NativeMethods.SetWindowAnimations(true);
            return Task.CompletedTask;
        }
    }
}
