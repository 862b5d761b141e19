/*
 * Owns the lockdown protectors for the shell. The constructor builds the background-image and
 * explorer protectors. ActivateAsync builds the group only on the first call and starts it.
 * Dispose tears the group down and clears it, so a later ActivateAsync builds a new group. The new
 * group has fresh key and animation protectors but reuses the same desktop and explorer instances.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Modules.Config;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Shell.Protectors;


namespace GarmeVan.Shell
{
    public sealed class Security : IDisposable
    {
        private readonly BackgroundImageProtector desktopProtector;
        private readonly HideWindowsElementsProtector explorerProtector;
        private MultiProtector multiProtector;

        public Security(
            [NotNull] SafeConfigLoader safeConfigLoader,
            [NotNull] IEnvironment environment,
            [NotNull] IGarmeVanServiceLogger logger)
        {
            explorerProtector = new HideWindowsElementsProtector(safeConfigLoader, logger);
            desktopProtector = new BackgroundImageProtector(safeConfigLoader, environment);
        }

        public BackgroundImageProtector DesktopProtector => desktopProtector;

        public HideWindowsElementsProtector ExplorerProtector => explorerProtector;

        public Task ActivateAsync()
        {
            // After the first call, every further call returns at once, even if the first start
            // has not finished or failed.
            if (multiProtector != null)
                return Task.CompletedTask;

            // Start order is critical-key disabling, background image, window animations, then
            // explorer, because MultiProtector starts children sequentially in insertion order.
            var protector = new DisableSystemCriticalKeys();
            var secondProtector = new DisableWindowAnimations();
            multiProtector = new MultiProtector();
            multiProtector.Add(protector);
            multiProtector.Add(DesktopProtector);
            multiProtector.Add(secondProtector);
            multiProtector.Add(ExplorerProtector);
            return multiProtector.StartAsync();
        }

        public void Dispose()
        {
            multiProtector?.Dispose();
            // Clearing the field lets a later ActivateAsync build and start the group again.
            multiProtector = null;
        }
    }
}
