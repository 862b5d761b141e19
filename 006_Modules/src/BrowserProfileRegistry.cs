/*
 * Keeps one cleanup tracker per WebView2 profile name and uses it to clear configured browsing
 * data from that profile, once when the name is first registered and again whenever the default
 * session raises logout cleanup. Callers reach the single registry instance, which creates
 * trackers lazily under its own lock and forwards registrations and removals to them. Each tracker
 * holds the currently registered profile objects and remembers the last one removed, so a cleanup
 * target remains after every view is gone. Logout cleanup runs on a shared dispatcher, retries
 * once after invalidating the kept-alive profile, and calls Finish on the session handler in a
 * finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GarmeVan.Common;
using GarmeVan.Common.Contracts.Logger;
using GarmeVan.Common.Module.Dispatchers;
using GarmeVan.Configuration;
using GarmeVan.Modules.Browsers.Edge;
using GarmeVan.Modules.Contracts.Sessions;
using Microsoft.Web.WebView2.Core;
using ILogger = GarmeVan.Modules.Contracts.Logger.ILogger;

// Coordinates profile-scoped browsing data cleanup across sessions.
internal sealed class BrowserProfileRegistry
{
    /// <summary>
    /// Created by the first GetInstance call and returned to every later caller.
    /// </summary>
    private static BrowserProfileRegistry instance;
    private readonly object normalGate = new object();
    /// <summary>
    /// Keyed by CoreWebView2Profile.ProfileName and guarded by normalGate; entries are never
    /// removed here, so a tracker lives as long as the registry.
    /// </summary>
    private readonly Dictionary<string, ProfileCleanupTracker> profileStates = new Dictionary<string, ProfileCleanupTracker>();
    private readonly GarmeVanConfig config;
    private readonly ILogger logger;
    private readonly ISessions sessions;
    private readonly EdgeProfileKeepAlive edgeProfileKeepAlive;

    private BrowserProfileRegistry(ISessions sessions, GarmeVanConfig config, ILogger logger, EdgeProfileKeepAlive edgeProfileKeepAlive)
    {
        this.sessions = sessions;
        this.config = config;
        this.logger = logger;
        this.edgeProfileKeepAlive = edgeProfileKeepAlive;
    }

    internal static BrowserProfileRegistry GetInstance(ISessions sessions, GarmeVanConfig config, ILogger logger, EdgeProfileKeepAlive edgeProfileKeepAlive)
    {
        // Only the first call's arguments are used; later calls get the existing instance and
        // their arguments are ignored.
        lock (typeof(BrowserProfileRegistry))
        {
            if (instance != null)
            {
                return instance;
            }

            instance = new BrowserProfileRegistry(sessions, config, logger, edgeProfileKeepAlive);
            return instance;
        }
    }

    public Task RegisterProfileUsageAsync(CoreWebView2Profile profile, bool normalCleanupBlocked)
    {
        lock (normalGate)
        {
            // normalCleanupBlocked is read only when the tracker for a name is created, so later
            // registrations cannot change it.
            if (!profileStates.TryGetValue(profile.ProfileName, out ProfileCleanupTracker state))
            {
                state = new ProfileCleanupTracker(sessions, config, logger, edgeProfileKeepAlive, profile.ProfileName, normalCleanupBlocked);
                profileStates.Add(profile.ProfileName, state);
            }

            // Every caller for the same name gets the tracker's single first-use cleanup task, so
            // they all await the same clearing run.
            return state.RegisterProfileUsageAsync(profile);
        }
    }

    public void UnregisterProfileUsage(string profileName, CoreWebView2Profile profile)
    {
        lock (normalGate)
        {
            // Names that were never registered are ignored.
            if (!profileStates.TryGetValue(profileName, out ProfileCleanupTracker state))
            {
                return;
            }

            // The tracker's bool result is not used here.
            state.UnregisterProfileUsage(profile);
        }
    }

    // Tracks the profiles known for one profile name and clears their browsing data on first use and on logout.
    private sealed class ProfileCleanupTracker
    {
        private const int MaxCleanupAttempts = 2;

        /// <summary>
        /// Guarded by locking the list itself; it can hold several profile objects for one name at
        /// once.
        /// </summary>
        private readonly List<CoreWebView2Profile> knownProfiles = new List<CoreWebView2Profile>();
        private readonly ISessionCleanupHandler cleanupHandler;
        private readonly GarmeVanConfig config;
        private readonly ILogger logger;
        private readonly EdgeProfileKeepAlive edgeProfileKeepAlive;
        private readonly string profileName;
        private readonly bool normalCleanupBlocked;
        /// <summary>
        /// Set by UnregisterProfileUsage and used as a fallback target when no registered profile
        /// remains.
        /// </summary>
        private CoreWebView2Profile lastKnownProfile;
        /// <summary>
        /// Assigned on the first registration only, so first-use cleanup runs once per tracker.
        /// </summary>
        private Task cleanupTask;

        public ProfileCleanupTracker(ISessions sessions, GarmeVanConfig config, ILogger logger, EdgeProfileKeepAlive edgeProfileKeepAlive, string profileName, bool normalCleanupBlocked)
        {
            this.config = config;
            this.logger = logger;
            this.edgeProfileKeepAlive = edgeProfileKeepAlive;
            this.profileName = profileName;
            this.normalCleanupBlocked = normalCleanupBlocked;
            cleanupHandler = sessions.Default.CreateCleanupHandler("profileLogoutCleanup:" + profileName, -4);
            cleanupHandler.NeedsCleanup += handler =>
            {
                var cleanupDispatcher = SharedDispatchers.GetSharedWindowDispatcher("Browsers.ProfileLogoutCleanup", "Browsers.ProfileLogoutCleanup");
                // The result is discarded, so the event handler returns at once while the cleanup
                // runs on the dispatcher.
                _ = cleanupDispatcher.InvokeAsync<Task>(async () =>
                {
                    try
                    {
                        // Returning here still reaches the finally block, so the handler is
                        // finished without clearing anything.
                        if (this.normalCleanupBlocked)
                        {
                            return;
                        }

                        for (int attempt = 1; attempt <= MaxCleanupAttempts; ++attempt)
                        {
                            // A profile from the keep-alive is preferred; the registered or last
                            // removed profile is only a fallback.
                            CoreWebView2Profile profile = await this.edgeProfileKeepAlive.EnsureProfileForCleanupAsync(this.profileName);
                            if (profile == null)
                            {
                                lock (knownProfiles)
                                {
                                    // Picks the most recently registered profile, else the last
                                    // one removed.
                                    profile = knownProfiles.LastOrDefault() ?? lastKnownProfile;
                                }
                            }

                            if (profile == null)
                            {
                                this.logger.Warn("Failed to ensure a WebView2 profile for logout cleanup: " + this.profileName + ".", null, LogType.Session);
                                return;
                            }

                            if (await CleanupUnusedProfileAsync(profile))
                            {
                                return;
                            }

                            // Invalidating the kept-alive profile makes the next attempt request a
                            // fresh one; after the last attempt it only precedes the error log.
                            this.edgeProfileKeepAlive.InvalidateProfile(this.profileName);
                        }

                        this.logger.Error(string.Format("Failed to clear the used WebView2 profile during logout: {0} (attempts: {1})", this.profileName, MaxCleanupAttempts), null, LogType.Session);
                    }
                    finally
                    {
                        // Runs on success, early return or exception, so the session handler is
                        // always told the cleanup ended and the dispatcher is released.
                        cleanupHandler.Finish();
                        cleanupDispatcher.Dispose();
                    }
                }, "ClearLogoutProfileBrowsingData", "ClearLogoutProfileBrowsingData", "Browsers.ProfileLogoutCleanup");
            };
        }

        public Task RegisterProfileUsageAsync(CoreWebView2Profile profile)
        {
            lock (knownProfiles)
            {
                // Example: registering A gives [A]; removing A keeps [A] with A as
                // lastKnownProfile; registering B then replaces it, giving [B]; registering C
                // gives [B, C].
                if (knownProfiles.Count == 0)
                {
                    knownProfiles.Add(profile);
                }
                else if (knownProfiles.Count == 1 && ReferenceEquals(knownProfiles[0], lastKnownProfile))
                {
                    knownProfiles[0] = profile;
                }
                else
                {
                    knownProfiles.Add(profile);
                }

                // Later registrations reuse the existing task instead of clearing again.
                if (cleanupTask == null)
                {
                    cleanupTask = CleanupUnusedProfileAsync(profile);
                }

                return cleanupTask;
            }
        }

        // Removes the profile registration. The last known profile remains available until a replacement profile registers.
        public bool UnregisterProfileUsage(CoreWebView2Profile profile)
        {
            lock (knownProfiles)
            {
                // A profile that is not in the list returns false and leaves lastKnownProfile
                // unchanged.
                if (!knownProfiles.Remove(profile))
                {
                    return false;
                }

                lastKnownProfile = profile;
                // When the last profile is removed it is put back as a placeholder so the list
                // never becomes empty after first use; the next registration replaces it.
                bool shouldCreateRestarted = knownProfiles.Count == 0;
                if (shouldCreateRestarted)
                {
                    knownProfiles.Add(profile);
                }

                return shouldCreateRestarted;
            }
        }

        private async Task<bool> CleanupUnusedProfileAsync(CoreWebView2Profile profile)
        {
            try
            {
                LogoutConfig logout = config.Logout;
                // Example: ClearCache on, ClearAuthCache off and ClearStorageData on with only
                // Cookies set gives DiskCache | Cookies.
                var dataKinds = (CoreWebView2BrowsingDataKinds)0;
                if (logout.ClearCache)
                {
                    dataKinds |= CoreWebView2BrowsingDataKinds.DiskCache;
                }

                if (logout.ClearAuthCache)
                {
                    dataKinds |= CoreWebView2BrowsingDataKinds.DownloadHistory | CoreWebView2BrowsingDataKinds.GeneralAutofill | CoreWebView2BrowsingDataKinds.PasswordAutosave | CoreWebView2BrowsingDataKinds.BrowsingHistory | CoreWebView2BrowsingDataKinds.AllProfile;
                }

                if (logout.ClearStorageData)
                {
                    if (logout.Storages.Cookies)
                    {
                        dataKinds |= CoreWebView2BrowsingDataKinds.Cookies;
                    }

                    if (logout.Storages.CacheStorage)
                    {
                        dataKinds |= CoreWebView2BrowsingDataKinds.CacheStorage;
                    }

                    if (logout.Storages.FileSystem)
                    {
                        dataKinds |= CoreWebView2BrowsingDataKinds.FileSystems;
                    }

                    if (logout.Storages.IndexDb)
                    {
                        dataKinds |= CoreWebView2BrowsingDataKinds.IndexedDb;
                    }

                    if (logout.Storages.LocalStorage)
                    {
                        dataKinds |= CoreWebView2BrowsingDataKinds.LocalStorage;
                    }

                    if (logout.Storages.WebSql)
                    {
                        dataKinds |= CoreWebView2BrowsingDataKinds.WebSql;
                    }
                }

                // With no kinds selected the clear call is skipped, but cookies are still applied
                // and the method reports success.
                if (dataKinds != 0)
                {
                    await profile.ClearBrowsingDataAsync(dataKinds);
                }

                WebViewCookieApplier.Apply(profile, config, logger);
                return true;
            }
            catch (Exception ex) when (IsProfileUseRace(ex))
            {
                logger.Warn(string.Format("Skipping cleanup for WebView2 profile because it was used: {0}. {1}", profileName, ex), null, LogType.Session);
                return false;
            }
            catch (Exception ex)
            {
                // Other failures also return false, so they are retried in the same way as a use
                // race.
                logger.Error("Failed to clear browsing data after logout: " + ex, null, LogType.Session);
                return false;
            }
        }

        private static bool IsProfileUseRace(Exception exception)
        {
            // Walks the inner-exception chain, so a matching cause wrapped at any depth counts; it
            // checks a fixed HResult and an InvalidOperationException whose message contains "in
            // use" in any letter case.
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                if (current.HResult == -2147019873)
                {
                    return true;
                }

                if (current is InvalidOperationException && current.Message.IndexOf("in use", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
