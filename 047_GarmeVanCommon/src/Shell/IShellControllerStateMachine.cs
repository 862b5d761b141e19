/*
 * Shell controller contract with asynchronous transitions to the Explorer shell, a custom shell or
 * no shell. Each transition takes an optional action, and the contract also exposes the current
 * shell window handle and custom window.
 */
using System;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace GarmeVan.Common.Shell
{
    public interface IShellControllerStateMachine
    {
        HWND ShellWindowHandle { get; }
        CustomShell.ICustomShellWindow CustomShellWindow { get; }

        Task StartExplorerShell(Action actionWhenStateIsReached = null);
        Task StartCustomShell(Action actionWhenStateIsReached = null);
        Task RemoveShell(Action actionWhenStateIsReached = null);
    }
}
