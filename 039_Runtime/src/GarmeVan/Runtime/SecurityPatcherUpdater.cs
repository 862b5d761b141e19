/*
 * Merges directory, executable and registry rules from three content-service configurations into
 * the current user's system security settings, and writes the settings back only when the merge
 * changes them. UpdateSecuritySettingsAsync checks the system credentials with the user service
 * and loads the current settings. ApplyPoliciesAsync then fetches the three configurations in
 * parallel, builds a new settings object from the current one, and runs the three Add methods on
 * it. It compares the JSON form of both objects and calls ApplySettingsAsync only on a difference
 * or for DeviceSettings. Every failure path ends in UpdateSecuritySettingsResult.Error rather than
 * an exception.
 */
namespace GarmeVan.Runtime
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using DryIoc;
    using JsonRPC;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using GarmeVan.Common.Contracts;
    using GarmeVan.Common.Contracts.Service;
    using GarmeVan.Common.User;
    using GarmeVan.Modules.Contracts.Logger;
    using GarmeVan.Watchdog;

    public sealed class SecurityPatcherUpdater
    {
        /// <summary>
        /// Used to resolve message clients, and also written to: GetContentService registers the
        /// content-service client here on first use.
        /// </summary>
        private readonly Container container;

        private readonly ILogger logger;

        private readonly IGarmeVanServiceSystem garmeVanServiceSystem;

        private readonly IGarmeVanServiceUsers garmeVanServiceUsers;

        /// <summary>
        /// Needs a MessageClient registered under the key "ServiceMessageClient"; both service
        /// proxies come from that one client.
        /// </summary>
        public SecurityPatcherUpdater(Container container, ILogger logger)
        {
            this.logger = logger;
            this.container = container;

            var messageClient = container.Resolve<MessageClient>("ServiceMessageClient");
            this.garmeVanServiceSystem = messageClient.GetProxy<IGarmeVanServiceSystem>();
            this.garmeVanServiceUsers = messageClient.GetProxy<IGarmeVanServiceUsers>();
        }

        /// <summary>
        /// Returns Error, NoRestartNeeded or RestartNeeded; the restart result only comes from a
        /// successful ApplySettingsAsync.
        /// </summary>
        public async Task<UpdateSecuritySettingsResult> UpdateSecuritySettingsAsync()
        {
            UserCredentials garmeVanUserCredentials = this.garmeVanServiceSystem.GarmeVanUserCredentials;
            // Without credentials nothing can be verified or loaded, so the method stops before
            // any service call.
            if (garmeVanUserCredentials == null)
            {
                return UpdateSecuritySettingsResult.Error;
            }

            try
            {
                var credentialsVerificationResult =
                    await this.garmeVanServiceUsers.VerifyCredentials(garmeVanUserCredentials)
                        .ConfigureAwait(false);
                if (!credentialsVerificationResult.Valid)
                {
                    this.logger.Error(
                        $"Could not verify credentials '{garmeVanUserCredentials}': {credentialsVerificationResult.InvalidReason}");
                    return UpdateSecuritySettingsResult.Error;
                }

                var systemSecuritySettings = await this.garmeVanServiceUsers.GetSystemSecuritySettings(garmeVanUserCredentials);
                // DeviceSettings is only logged here; ApplyPoliciesAsync always rewrites such
                // settings, and ApplySettingsAsync changes their type to Default.
                if (systemSecuritySettings.Type == SystemSecuritySettingsType.DeviceSettings)
                {
                    this.logger.Warn(string.Format("System security settings of user '{0}' invalid, setting to 'Default'", garmeVanUserCredentials));
                }

                return await this.ApplyPoliciesAsync(systemSecuritySettings).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Failures from the content fetches in ApplyPoliciesAsync also end up here. DryIoc
                // raises ContainerException when resolution fails, so that case is logged as a
                // warning and not as a credential error.
                if (e is ContainerException)
                {
                    this.logger.Warn($"User settings for '{garmeVanUserCredentials}' have not been loaded");
                }
                else
                {
                    this.logger.Error($"Could not verify credentials '{garmeVanUserCredentials}': {e.Message}");
                }

                return UpdateSecuritySettingsResult.Error;
            }
        }

        private async Task<UpdateSecuritySettingsResult> ApplyPoliciesAsync(SystemSecuritySettings currentSystemSecuritySettings)
        {
            var contentService = this.GetContentService();

            // The three lookups run on the thread pool at the same time; if any of them throws,
            // WhenAll rethrows and the catch in UpdateSecuritySettingsAsync handles it.
            var settingsDirAccess = Task.Run(() => contentService.GetConfigurationByName("settings.dir-access.V1"));

            var settingsFileAccess = Task.Run(() => contentService.GetConfigurationByName("settings.file-access.V1"));

            var getRegistryPolicyProfile = Task.Run(() => contentService.GetConfigurationByName("registry-policy-profile.V1"));

            await Task.WhenAll(settingsDirAccess, settingsFileAccess, getRegistryPolicyProfile).ConfigureAwait(false);

            // Reading Result does not block here, because WhenAll has already completed all three
            // tasks.
            var directoryAccessRights = settingsDirAccess.Result;
            var settingsFileAccessList = settingsFileAccess.Result;
            var registryPolicyAndExecutableList = getRegistryPolicyProfile.Result;

            var systemSecuritySettings = new SystemSecuritySettings(currentSystemSecuritySettings);

            // Each Add method returns early on a null configuration, so a missing configuration
            // leaves that part of the settings as it was.
            this.AddDirectories(systemSecuritySettings, directoryAccessRights);
            this.AddExecutables(systemSecuritySettings, settingsFileAccessList);
            this.AddRegistryRules(systemSecuritySettings, registryPolicyAndExecutableList);

            // Check if global security settings changed since the last verification
            if (currentSystemSecuritySettings.Type == SystemSecuritySettingsType.DeviceSettings || !JToken
                    .DeepEquals(JToken.FromObject(currentSystemSecuritySettings),
                        JToken.FromObject(systemSecuritySettings)))
                return await this.ApplySettingsAsync(systemSecuritySettings).ConfigureAwait(false);

            // Reached when the type is not DeviceSettings and the merged JSON equals the current
            // JSON, for example when the content rows match the generated entries already present.
            return UpdateSecuritySettingsResult.NoRestartNeeded;
        }

        /// <summary>
        /// Only toggles Enabled on policies that already exist, matched by Id across all groups;
        /// rows never add policies. If two rows share an Id, the later row wins. If two policies
        /// share an Id, only the first is changed.
        /// </summary>
        private void AddRegistryRules(SystemSecuritySettings result, ContentProjectConfiguration registryPolicyAndExecutableList)
        {
            if (registryPolicyAndExecutableList == null)
            {
                return;
            }

            var securityRegistryRows = registryPolicyAndExecutableList.GetRows<SecurityRegistryRow>(JsonSerializerHelper.DefaultSerializer);
            if (securityRegistryRows != null)
            {
                foreach (var row in securityRegistryRows)
                {
                    var registryPolicy =
                        result.RegistryPolicyGroups.SelectMany(g => g.Policies)
                            .FirstOrDefault(a => a.Id == row.Id);
                    if (registryPolicy == null)
                    {
                        this.logger.Warn("Registry policy not found");
                    }
                    else
                    {
                        registryPolicy.Enabled = row.Enabled;                        
                    }
                }
            }
           
        }

        /// <summary>
        /// Rebuilds the generated part of the program list from the content rows.
        /// </summary>
        private void AddExecutables(SystemSecuritySettings result, ContentProjectConfiguration executableRightsList)
        {
            if (executableRightsList == null)
            {
                return;
            }

            // Dropping earlier generated entries first keeps repeated runs from piling up
            // duplicates; entries with IsGenerated false are kept.
            result.Programs.RemoveAll(a => a.IsGenerated);
            var securityFileAccessRows = executableRightsList.GetRows<SecurityFileAccessRow>(JsonSerializerHelper.DefaultSerializer);
               
            if (securityFileAccessRows != null)
            {
                foreach (var row in securityFileAccessRows)
                {
                    // Denied is the inverse of AllowExecute: a row with AllowExecute false becomes
                    // a denied entry.
                    var programAccess = new ExecutableAccess
                    {
                        IsGenerated = true,
                        Path = row.Path,
                        Denied = !row.AllowExecute,
                        x64 = row.X64
                    };

                    result.Programs.Add(programAccess);
                }
            }
        }

        /// <summary>
        /// Works like AddExecutables: generated directory rights are removed and rebuilt from the
        /// rows, and other entries stay untouched.
        /// </summary>
        private void AddDirectories(SystemSecuritySettings result, ContentProjectConfiguration directoryRightsList)
        {
            if (directoryRightsList == null)
            {
                return;
            }

            result.DirectoryAccessRights.RemoveAll(k => k.IsGenerated);
            var securityDirectoryAccessRows = directoryRightsList.GetRows<SecurityDirectoryAccessRow>(JsonSerializerHelper.DefaultSerializer);
            if (securityDirectoryAccessRows != null)
            {
                foreach (var row in securityDirectoryAccessRows)
                {
                    var directoryAccessRight = new DirectoryAccessRight
                    {
                        IsGenerated = true,
                        Path = row.Path,
                        Execute = row.AllowExecute,
                        Read = row.AllowRead,
                        Write = row.AllowWrite,
                        x64 = row.X64
                    };

                    result.DirectoryAccessRights.Add(directoryAccessRight);
                }
            }
        }

        /// <summary>
        /// Type is set to Default before sending, so on the next run a stored copy no longer takes
        /// the forced DeviceSettings path. The credentials are read again from the system service
        /// here, not taken from the earlier caller.
        /// </summary>
        private async Task<UpdateSecuritySettingsResult> ApplySettingsAsync(SystemSecuritySettings currentSystemSecuritySettings)
        {
            this.logger.Info("Update security settings");
            currentSystemSecuritySettings.Type = SystemSecuritySettingsType.Default;

            try
            {
                await this.garmeVanServiceUsers
                    .ApplySystemSecuritySettings(this.garmeVanServiceSystem.GarmeVanUserCredentials,
                        currentSystemSecuritySettings).ConfigureAwait(false);
                this.logger.Info("Security settings updated, restart required");
                // Any failure while sending is logged and reported as Error instead of being
                // thrown.
                return UpdateSecuritySettingsResult.RestartNeeded;
            }
            catch (Exception e)
            {
                this.logger.Error("Error updating security settings: " + e.Message);
                return UpdateSecuritySettingsResult.Error;
            }
        }

        /// <summary>
        /// The first call finds nothing under "IContentService" and gets null instead of an
        /// exception. It then creates and starts a client and registers it under that key, so later
        /// calls reuse the same client.
        /// </summary>
        private IContentService GetContentService()
        {
            MessageClient messageClient = this.container.Resolve<MessageClient>("IContentService", IfUnresolved.ReturnDefaultIfNotRegistered);

            if (messageClient == null)
            {
                messageClient = new PingableMessageClient(global::GarmeVan.Common.Module.MessageServerNames.ContentService, "Content");
                messageClient.Start(int.MaxValue, true);
                this.container.RegisterInstance(messageClient, serviceKey: "IContentService");
            }

            return messageClient.GetProxy<IContentService>();
        }

        /// <summary>
        /// Row shape for the directory-access configuration read by AddDirectories.
        /// </summary>
        private class SecurityDirectoryAccessRow
        {
            public readonly bool AllowExecute;

            public readonly bool AllowRead;
            public readonly string Path;

            public readonly bool? X64;

            public bool AllowWrite;

            public SecurityDirectoryAccessRow(string path, bool allowRead, bool allowWrite, bool allowExecute, string x64)
            {
                this.Path = path;
                this.AllowExecute = allowExecute;
                this.AllowRead = allowRead;
                this.AllowWrite = allowWrite;
                // X64 is set only for the exact strings "1" and "0"; any other value, null
                // included, leaves it null.
                if (x64 == "1") this.X64 = true;
                if (x64 == "0") this.X64 = false;
            }
        }

        /// <summary>
        /// Row shape for the file-access configuration; X64 follows the same "1"/"0" rule as the
        /// directory rows.
        /// </summary>
        private class SecurityFileAccessRow
        {
            public readonly bool AllowExecute;
            public readonly string Path;

            public readonly bool? X64;

            public SecurityFileAccessRow(string path, bool allowExecute, string x64)
            {
                this.Path = path;
                this.AllowExecute = allowExecute;
                if (x64 == "1") this.X64 = true;
                if (x64 == "0") this.X64 = false;
            }
        }

        /// <summary>
        /// Row shape for the registry profile; Id must match an existing policy Id for the row to
        /// have any effect.
        /// </summary>
        private class SecurityRegistryRow
        {
            public readonly bool Enabled;
            public readonly string Id;

            public SecurityRegistryRow(string id, bool enabled)
            {
                this.Id = id;
                this.Enabled = enabled;
            }
        }
    }
}
