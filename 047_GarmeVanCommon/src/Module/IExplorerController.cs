using System;
using System.Threading.Tasks;
using Vanara.PInvoke;

namespace GarmeVan.Common.Module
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

    /// <summary>Log facilities of the shell controllers.</summary>
    public static class UsageTag
    {
        public const string ExplorerController = nameof(ExplorerController);
    }
}
