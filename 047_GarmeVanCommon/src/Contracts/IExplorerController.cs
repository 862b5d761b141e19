using System;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace GarmeVan.Common.Contracts
{
    public interface IExplorerController : IDisposable
    {
        HWND ShellWindowHandle { get; }

        bool SuppressWindowsUi { get; set; }

        bool SuppressWindowsExplorerWindows { get; set; }

        bool HasInitializedProfile { get; set; }

        Task RestartExplorerShell(Action actionWhenStateIsReached = null);

        Task StartExplorerShell(Action actionWhenStateIsReached = null);

        Task StartCustomShell(Action actionWhenStateIsReached = null);
    }
}
