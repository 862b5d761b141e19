/*
 * Starts the kiosk shell. On start it makes sure the user profile has been initialized through the
 * explorer controller, showing a wait dialog while that runs. It then turns on Windows UI
 * suppression and launches either the custom shell or Explorer. The constructor reads the shell
 * choice from config once, and stop disposes the controller.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using GarmeVan.Common;
using GarmeVan.Common.Configuration;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.Module;
using GarmeVan.Configuration;
using GarmeVan.Modules.Config;


namespace GarmeVan.Shell.Protectors
{
    public sealed class HideWindowsElementsProtector : Protector
    {
        private readonly IGarmeVanServiceLogger logger;
        private readonly IExplorerController explorerController;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Defaults to the custom shell and is only overwritten when the config could be loaded, so
        /// a failed config load still starts the custom shell.
        /// </summary>
        private readonly bool useCustomShell = true;
        public HideWindowsElementsProtector([NotNull] SafeConfigLoader safeConfigLoader, [NotNull] IGarmeVanServiceLogger logger)
        {
            if (safeConfigLoader.CouldLoadConfig)
            {
                useCustomShell = safeConfigLoader.Config.System.UseGarmeVanShell;
            }

            this.logger = logger;
            explorerController = new ExplorerController(logger);
        }

        public IExplorerController ExplorerController => explorerController;

        private async Task InitializeUserProfileAsync()
        {
            // Initialize user profile if not done already
            if (!ExplorerController.HasInitializedProfile)
            {
                logger.SafeInfo("Initializing user profile", "HideWindowsElementsProtector");
                // The initializer gets a registry-based completion check and a factory that shows
                // a wait dialog and returns the action that closes it.
                var userProfileInitializer = new ProfileInitializer(ExplorerController, () => RegistryAccess.IsUserProfileInitializationCompleted, () =>
                {
#pragma warning disable CA1416
                    var dialog = WaitDialog.Create(true);
#pragma warning restore CA1416
                    // The returned closure captures this dialog instance, so whoever calls it
                    // closes exactly the dialog this factory opened.
                    return () => dialog.Close();
                });
                // Failures are logged and swallowed, so OnStart still suppresses the Windows UI
                // and starts a shell even when profile setup failed or threw.
                try
                {
                    if (await userProfileInitializer.InitializeAsync())
                    {
                        logger.SafeInfo("User profile initialization finished", "HideWindowsElementsProtector");
                    }
                    else
                    {
                        logger.SafeWarn("User profile initialization unsuccessful", "HideWindowsElementsProtector");
                    }
                }
                catch (Exception x)
                {
                    logger.SafeError($"Unexpected error during user profile initialization: {x}", "HideWindowsElementsProtector");
                }
            }
        }

        protected override async Task OnStart()
        {
            // Profile initialization must finish before UI suppression and shell launch, because
            // the wait dialog it may show has to appear first.
            await InitializeUserProfileAsync().ConfigureAwait(false);
            ExplorerController.SuppressWindowsUi = true;

            if (useCustomShell)
            {
                await ExplorerController.StartCustomShell().ConfigureAwait(false);
                logger.SafeVerbose("start custom shell executed", "HideWindowsElementsProtector");
            }
            else
            {
                await ExplorerController.StartExplorerShell().ConfigureAwait(false);
                logger.SafeVerbose("start explorer shell executed", "HideWindowsElementsProtector");
            }
        }

        protected override Task OnStop()
        {
            // syncRoot is used only here; it serializes concurrent stop calls so the controller is
            // not disposed from two threads at once.
            lock (syncRoot)
            {
                ExplorerController.Dispose();
            }

            return Task.CompletedTask;
        }
    }
}
