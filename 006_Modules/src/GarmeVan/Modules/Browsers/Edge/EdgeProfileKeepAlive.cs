using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using DryIoc;
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Browsers;
using Microsoft.Web.WebView2.WinForms;

namespace GarmeVan.Modules.Browsers.Edge
{
    public class EdgeProfileKeepAlive : IDisposable
    {
        private readonly IRuntime Runtime;
        private readonly IBrowserHelper BrowserHelper;
        private Form KeepAliveWindow;
        private readonly object _lock = new object();
        private readonly Common.Module.Dispatchers.SharedWindowDispatcher SharedWindowDispatcher = Common.Module.Dispatchers.SharedDispatchers.GetSharedWindowDispatcher("129b58fe-4243-4f0e-a42b-b1c5db3db781", "EdgeProfileKeepAliveWindowDispatcher");
        private readonly Dictionary<string, ProfileEntry> _profiles = new Dictionary<string, ProfileEntry>();
        private WebView2Globals _webView2Globals;

        public EdgeProfileKeepAlive(IRuntime runtime, IBrowserHelper browserHelper)
        {
            Runtime = runtime;
            BrowserHelper = browserHelper;
            Runtime.Exiting += OnExiting;
        }

        private void OnExiting()
        {
            ReleaseAllProfiles();
        }

        public Task EnsureInitializedAsync(WebView2Globals webView2Globals, string profileName)
        {
            ProfileEntry entry;
            lock (_lock)
            {
                _webView2Globals = webView2Globals;
                if (_profiles.TryGetValue(profileName, out entry))
                {
                    return entry.InitializationTask;
                }

                entry = new ProfileEntry();
                _profiles[profileName] = entry;
            }

            // Start async initialization outside the lock
            _ = EnsureWebView2AndNavigateAsync(webView2Globals, profileName, entry);
            return entry.InitializationTask;
        }

        private async Task EnsureWebView2AndNavigateAsync(WebView2Globals webView2Globals, string profileName, ProfileEntry profileEntry)
        {
            try
            {
                // Step 1: Create the WebView2 control inside the keep-alive form
                lock (_lock)
                {
                    // Double-check our entry still exists
                    if (!_profiles.TryGetValue(profileName, out var current) || current != profileEntry)
                    {
                        return;
                    }

                    if (KeepAliveWindow == null)
                    {
                        KeepAliveWindow = new Form
                        {
                            ShowInTaskbar = false,
                            FormBorderStyle = FormBorderStyle.None,
                            StartPosition = FormStartPosition.Manual,
                            Left = -32000,
                            Top = -32000,
                            Width = 1,
                            Height = 1,
                            Opacity = 0
                        };

                        // Force native window creation so IsHandleCreated returns true.
                        KeepAliveWindow.CreateControl();
                    }

                    profileEntry.WebView = new WebView2
                    {
                        Visible = false,
                        Dock = DockStyle.Fill,
                        CreationProperties = new CoreWebView2CreationProperties
                        {
                            ProfileName = profileName,
                            IsInPrivateModeEnabled = false
                        }
                    };

                    KeepAliveWindow.Controls.Add(profileEntry.WebView);
                }

                // Step 2: Initialize CoreWebView2 on this thread (WebView2.EnsureCoreWebView2Async
                // requires the control's thread). InitializationTask is only completed afterwards.
                await profileEntry.WebView.EnsureCoreWebView2Async(webView2Globals.Environment);

                // Step 3: Navigate to a neutral URL to activate the profile.
                // Setting UserAgent before Navigate so the first request already carries our user agent.
                profileEntry.WebView.CoreWebView2.Settings.UserAgent = BrowserHelper.EdgeUserAgent;
                profileEntry.WebView.CoreWebView2.Navigate("about:blank");
            }
            catch
            {
                // If initialization fails, remove the entry so the next call retries.
                lock (_lock)
                {
                    if (_profiles.TryGetValue(profileName, out var current) && current == profileEntry)
                    {
                        try
                        {
                            if (profileEntry.WebView != null)
                            {
                                KeepAliveWindow?.Controls.Remove(profileEntry.WebView);
                                profileEntry.WebView.Dispose();
                            }
                        }
                        catch
                        {
                        }

                        _profiles.Remove(profileName);
                    }
                }
            }
            finally
            {
                // Completed even on failure so callers unblock; next call will re-run initialization.
                profileEntry.CompleteInitialization();
            }
        }

        /// <summary>
        /// Returns the CoreWebView2Profile for the specified profile name if already initialized,
        /// or null if not yet initialized. Use EnsureProfileForCleanupAsync if you need the profile
        /// to be initialized first.
        /// </summary>
        public Microsoft.Web.WebView2.Core.CoreWebView2Profile GetProfileOrNull(string profileName)
        {
            lock (_lock)
            {
                if (_profiles.TryGetValue(profileName, out var profileEntry))
                {
                    return profileEntry.WebView?.CoreWebView2?.Profile;
                }

                return null;
            }
        }

        /// <summary>
        /// Ensures the profile is initialized (WebView2 created + navigated to about:blank) and
        /// returns its CoreWebView2Profile, or null if no WebView2 environment is known yet.
        /// </summary>
        public async Task<Microsoft.Web.WebView2.Core.CoreWebView2Profile> EnsureProfileForCleanupAsync(string profileName)
        {
            WebView2Globals webView2Globals;
            lock (_lock)
            {
                webView2Globals = _webView2Globals;
            }

            if (webView2Globals == null)
            {
                return null;
            }

            await EnsureInitializedAsync(webView2Globals, profileName);

            return GetProfileOrNull(profileName);
        }

        /// <summary>
        /// Invalidates the cached profile so it will be recreated on next EnsureInitializedAsync call.
        /// </summary>
        public void InvalidateProfile(string profileName)
        {
            lock (_lock)
            {
                if (!_profiles.TryGetValue(profileName, out var profileEntry))
                {
                    return;
                }

                try
                {
                    if (profileEntry.WebView != null)
                    {
                        KeepAliveWindow?.Controls.Remove(profileEntry.WebView);
                        profileEntry.WebView.Dispose();
                    }
                }
                catch
                {
                }

                _profiles.Remove(profileName);
                profileEntry.CompleteInitialization();
            }
        }

        public void ReleaseAllProfiles()
        {
            SharedWindowDispatcher.Invoke(() =>
            {
                lock (_lock)
                {
                    try
                    {
                        KeepAliveWindow?.Dispose();
                    }
                    catch (Exception)
                    {
                        // Ignore any keep alive disposal errors as they won't impact cleanup/close behavior
                    }
                    finally
                    {
                        KeepAliveWindow = null;
                        foreach (var profileEntry in _profiles.Values)
                        {
                            profileEntry.CompleteInitialization();
                        }

                        _profiles.Clear();
                    }
                }
            }, nameof(ReleaseAllProfiles), SharedWindowDispatcher.IntendedUsage);
        }

        public void Dispose()
        {
            Runtime.Exiting -= OnExiting;
            ReleaseAllProfiles();
            SharedWindowDispatcher.Dispose();
        }

        private sealed class ProfileEntry
        {
            private readonly TaskCompletionSource<bool> _initCompletionSource = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            public WebView2 WebView { get; set; }
            public Task InitializationTask => _initCompletionSource.Task;
            public void CompleteInitialization() => _initCompletionSource.TrySetResult(true);
        }
    }
}
