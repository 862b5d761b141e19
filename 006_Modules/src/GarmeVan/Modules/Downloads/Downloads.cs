/*
 * Manages file downloads: it checks whether a download may start, creates tracked downloads with
 * unique file names inside one configured folder, and relays their update, seen and cancel
 * notifications. Setup has to come first: InitializeSync stores the configuration, prepares and
 * probes the download folder, installs the permitted-URL filters and only then sets IsInitialized.
 * CheckCanDownload, ClearAllDownloadsAsync and CleanDownloadFolderAsync refuse to act before that.
 * One lock object guards both the download list and the URL filter list, while event subscriptions
 * are swapped lock-free.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using GarmeVan.Modules.Contracts;
using GarmeVan.Modules.Contracts.Browsers;
using GarmeVan.Modules.Contracts.Downloads;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Logger;
using GarmeVan.Modules.Contracts.UI.Dialogs;
using GarmeVan.Configuration;
using JsonRPC;
using LogType = GarmeVan.Common.Contracts.Logger.LogType;

namespace GarmeVan.Modules.Downloads
{
    public class Downloads : IDownloads, IDelayedInitializable<DownloadsConfig>
    {
        #region Fields

        private readonly IMessageHandler messageHandler;
        private readonly IDialogs dialogs;
        private readonly ILogger logger;
        private readonly IEnvironment environment;
        private readonly IBrowserHelper browserHelper;

        private readonly object _downloadsLock = new object();
        /// <summary>
        /// Downloads that have been created and not yet removed; FileExists also uses it so that
        /// pending targets count as taken names.
        /// </summary>
        private readonly List<Download> downloads = new List<Download>();
        /// <summary>
        /// Absolute folder path set by InitializeSync only when downloads are enabled and path
        /// resolution succeeds; otherwise it stays null.
        /// </summary>
        private string downloadDirectory;
        private DownloadsConfig config;
        /// <summary>
        /// Filters are checked in insertion order and the first match wins, so a permitted entry
        /// added before the catch-all block overrides it.
        /// </summary>
        private readonly List<RestrictedDownloadUrlFilter> urlFilters = new List<RestrictedDownloadUrlFilter>();
        private NewDownloadEventHandler onNewDownload;
        private DownloadUpdatedEventHandler onDownloadUpdated;
        private DownloadSeenEventHandler onDownloadSeen;
        private bool isInitialized;

        #endregion

        #region Constructors

        public Downloads(IMessageHandler messageHandler, IEnvironment environment, IDialogs dialogs, ILogger logger, IBrowserHelper browserHelper)
        {
            this.messageHandler = messageHandler;
            this.dialogs = dialogs;
            this.logger = logger;
            this.environment = environment;
            this.browserHelper = browserHelper;
        }

        #endregion

        #region Events

        public event NewDownloadEventHandler NewDownload
        {
            add
            {
                // Lock-free subscribe: combine against a snapshot and retry if another thread
                // replaced the field between the read and the compare-exchange, so no concurrent
                // subscription is lost.
                NewDownloadEventHandler newValue, comparand;
                NewDownloadEventHandler existing = onNewDownload;
                do
                {
                    comparand = existing;
                    newValue = (NewDownloadEventHandler)Delegate.Combine(comparand, value);
                    existing = System.Threading.Interlocked.CompareExchange(ref onNewDownload, newValue, comparand);
                } while (!ReferenceEquals(existing, comparand));
            }
            remove
            {
                // Same compare-exchange retry loop as add, but it removes the handler from the
                // snapshot.
                NewDownloadEventHandler newValue, comparand;
                NewDownloadEventHandler existing = onNewDownload;
                do
                {
                    comparand = existing;
                    newValue = (NewDownloadEventHandler)Delegate.Remove(comparand, value);
                    existing = System.Threading.Interlocked.CompareExchange(ref onNewDownload, newValue, comparand);
                } while (!ReferenceEquals(existing, comparand));
            }
        }

        public event DownloadUpdatedEventHandler Updated
        {
            add
            {
                // Same lock-free retry pattern as NewDownload, applied to the Updated handler
                // field.
                DownloadUpdatedEventHandler newValue, comparand;
                DownloadUpdatedEventHandler existing = onDownloadUpdated;
                do
                {
                    comparand = existing;
                    newValue = (DownloadUpdatedEventHandler)Delegate.Combine(comparand, value);
                    existing = System.Threading.Interlocked.CompareExchange(ref onDownloadUpdated, newValue, comparand);
                } while (!ReferenceEquals(existing, comparand));
            }
            remove
            {
                DownloadUpdatedEventHandler newValue, comparand;
                DownloadUpdatedEventHandler existing = onDownloadUpdated;
                do
                {
                    comparand = existing;
                    newValue = (DownloadUpdatedEventHandler)Delegate.Remove(comparand, value);
                    existing = System.Threading.Interlocked.CompareExchange(ref onDownloadUpdated, newValue, comparand);
                } while (!ReferenceEquals(existing, comparand));
            }
        }

        public event DownloadSeenEventHandler Seen
        {
            add
            {
                // Same lock-free retry pattern, applied to the Seen handler field.
                DownloadSeenEventHandler newValue, comparand;
                DownloadSeenEventHandler existing = onDownloadSeen;
                do
                {
                    comparand = existing;
                    newValue = (DownloadSeenEventHandler)Delegate.Combine(comparand, value);
                    existing = System.Threading.Interlocked.CompareExchange(ref onDownloadSeen, newValue, comparand);
                } while (!ReferenceEquals(existing, comparand));
            }
            remove
            {
                DownloadSeenEventHandler newValue, comparand;
                DownloadSeenEventHandler existing = onDownloadSeen;
                do
                {
                    comparand = existing;
                    newValue = (DownloadSeenEventHandler)Delegate.Remove(comparand, value);
                    existing = System.Threading.Interlocked.CompareExchange(ref onDownloadSeen, newValue, comparand);
                } while (!ReferenceEquals(existing, comparand));
            }
        }

        #endregion

        #region Properties

        public string DownloadDirectory
        {
            get { return downloadDirectory; }
        }

        public IDownload[] All
        {
            get
            {
                // Returns a copy taken under the lock, so callers can enumerate it while downloads
                // are added or removed.
                lock (_downloadsLock)
                {
                    return downloads.ToArray();
                }
            }
        }

        #endregion

        #region Methods

        public bool CheckCanDownload(string url, long totalBytes)
        {
            // Before initialization there is no configuration or folder, so every request is
            // refused.
            if (!IsInitialized)
            {
                return false;
            }

            // Normalizes the URL first, so a file URL that carries its real target in the fragment
            // is judged by that target.
            url = fixUrl(url);

            // The checks short-circuit in this order, so at most one refusal is logged and shown
            // to the user per request.
            return !IsDownloadingDisabled(url)
                && !IsNoWriteAccess(url)
                && !IsDownloadSizeTooBig(url, totalBytes)
                && !IsUrlFilterTriggered(url);
        }

        public IDownload CreateDownload(string url, string fileName, long totalBytes)
        {
            url = fixUrl(url);
            // The unique target path is computed and the download is added under the same lock, so
            // two simultaneous downloads of the same name cannot pick the same path.
            lock (_downloadsLock)
            {
                // The stripped URL is handed to the download for its own use, while the full URL
                // is kept for the transfer.
                string safeUrl = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(url);
                var download = new Download(url, CalculateTargetPath(fileName), totalBytes, safeUrl, logger);
                download.Updated += OnDownloadOnUpdated;
                download.Seen += OnDownloadSeen;
                download.Cancelled += DownloadOnCancelled;
                downloads.Add(download);

                // Subscribers are notified while the lock is still held.
                onNewDownload?.Invoke(download);

                return download;
            }
        }

        void DownloadOnCancelled(IDownload sender)
        {
            // Cancelling a download takes it out of tracking through the same path as an explicit
            // removal.
            RemoveDownload(sender);
        }

        #endregion

        #region Url Filter methods

        public RestrictedDownloadUrlFilter[] UrlFilters
        {
            get
            {
                lock (_downloadsLock)
                {
                    return urlFilters.ToArray();
                }
            }
        }

        public void AddUrlFilter(RestrictedDownloadUrlFilter filter)
        {
            lock (_downloadsLock)
            {
                // Invalid filters are rejected before anything is stored; a null filter fails here
                // too, so the list never holds null.
                if (!filter.IsValid)
                {
                    throw new ArgumentException("Cannot add filter, because it is not valid. Check if only \"Block\" or \"Block\" with \"NeedsAuthorizedUser\" is set");
                }
                urlFilters.Add(filter);
            }
        }

        public void RemoveUrlFilter(RestrictedDownloadUrlFilter filter)
        {
            lock (_downloadsLock)
            {
                // Removes only the first filter equal to the given one; when none matches,
                // FirstOrDefault yields null and nothing is removed.
                urlFilters.Remove(urlFilters.FirstOrDefault(a => a.Equals(filter)));
            }
        }

        public void ClearUrlFilters()
        {
            lock (_downloadsLock)
            {
                urlFilters.Clear();
            }
        }

        public bool CanDownloadFromUrl(string url)
        {
            var filter = GetFilterForUrl(url);
            // No matching filter means the URL is allowed; otherwise the first matching filter's
            // Block flag decides.
            return filter == null || !filter.Block;
        }

        public RestrictedDownloadUrlFilter GetFilterForUrl(string url)
        {
            RestrictedDownloadUrlFilter match;
            Uri uri;
            try
            {
                // A URL that cannot be parsed, including null, falls into the catch branch.
                uri = CheckIfOfflineAppAndReturnUri(new Uri(url));
            }
            catch
            {
                lock (_downloadsLock)
                {
                    // An unparsable URL cannot match a pattern, so it is judged only by a blocking
                    // catch-all "*" filter; with none installed it is allowed.
                    return urlFilters.FirstOrDefault(a => a.Block && a.Filter.Url == "*");
                }
            }
            lock (_downloadsLock)
            {
                match = urlFilters.FirstOrDefault(a => a.IsMatching(uri));
            }
            return match;
        }

        private Uri CheckIfOfflineAppAndReturnUri(Uri uri)
        {
            // Only file URLs are unwrapped; any other scheme is returned unchanged.
            if (uri.OriginalString.StartsWith("file://"))
            {
                var fragment = uri.Fragment;
                if (!string.IsNullOrEmpty(fragment))
                {
                    return new Uri(Uri.UnescapeDataString(fragment.Substring(1)));
                }
            }
            return uri;
        }

        private string fixUrl(string url)
        {
            try
            {
                return CheckIfOfflineAppAndReturnUri(new Uri(url)).ToString();
            }
            catch
            {
                // An unparsable URL is passed on as given, and later checks deal with it.
                return url;
            }
        }

        #endregion

        #region Private Methods

        private void setupConfiguredFilters()
        {
            // Without restriction no filters are installed, so every URL passes the filter check.
            if (!config.RestrictToPermittedUrls)
            {
                return;
            }
            foreach (UrlFilter permitted in config.PermittedUrls)
            {
                // Permitted entries are added before the catch-all block below, so first-match
                // lookup lets them through.
                AddUrlFilter(new RestrictedDownloadUrlFilter() { Filter = permitted, Block = false, NeedsAuthorizedUser = false });
            }
            // Catch-all block that applies to every URL not matched by a permitted entry above,
            // and also to unparsable URLs.
            AddUrlFilter(new RestrictedDownloadUrlFilter() { Filter = new UrlFilter() { Url = "*" }, Block = true, NeedsAuthorizedUser = false });
        }

        /// <summary>
        /// The cast means only Download instances created by this class can be removed; any other
        /// IDownload implementation throws.
        /// </summary>
        public async void RemoveDownload(IDownload sender)
        {
            bool removed;
            lock (_downloadsLock)
            {
                removed = downloads.Remove((Download)sender);
            }
            // Only the call that actually removed the download disposes it, so repeated removals
            // or cancels dispose it once; disposal waits one second and happens outside the lock.
            if (removed)
            {
                await Task.Delay(1000);
                sender.Dispose();
            }
        }

        public async Task CleanDownloadFolderAsync()
        {
            if (!IsInitialized)
            {
                return;
            }

            // Downloads are cancelled and their fragments deleted before the folder is emptied.
            await ClearAllDownloadsAsync(false);
            if (!String.IsNullOrEmpty(DownloadDirectory))
            {
                // File system deletion runs on the thread pool so the caller's thread is not
                // blocked.
                await Task.Run(() => DeleteFilesInDirectory());
            }
        }

        public async Task ClearAllDownloadsAsync(bool deleteTemporaryOnly)
        {
            if (!IsInitialized)
            {
                return;
            }

            // Works on a snapshot from All, so downloads removed during cancellation do not
            // disturb the enumeration; fragment deletions run concurrently and are awaited
            // together.
            await Task.WhenAll(All.Select(a =>
                {
                    a.Cancel();
                    return a.DeleteFragmentsAsync(deleteTemporaryOnly);
                }).ToArray());
        }


        private void OnDownloadSeen(IDownload args)
        {
            onDownloadSeen?.Invoke(args);
        }

        private void OnDownloadOnUpdated(IDownload args)
        {
            onDownloadUpdated?.Invoke(args);
        }

        private string CalculateTargetPath(string targetPath)
        {
            // Only the bare file name is kept; any directory part of the suggested name is
            // dropped.
            string name = Path.GetFileName(targetPath);
            string extension = Path.GetExtension(name);
            string filename = Path.GetFileNameWithoutExtension(name);

            int counter = 1;

            string candidate = name;
            // Appends a counter until the name is free on disk and among tracked downloads.
            // Example: if "report.pdf" and "report(1).pdf" exist, the result is "report(2).pdf".
            while (FileExists(Path.Combine(downloadDirectory, candidate)))
            {
                candidate = String.Format("{0}({1}){2}", filename, counter, extension);
                counter++;
            }
            string fullPath = Path.GetFullPath(Path.Combine(downloadDirectory, candidate));
            // Rejects names such as ".." that resolve outside the folder, and an empty name that
            // resolves to the folder itself.
            if (!IsInsideDownloadDirectory(fullPath))
            {
                throw new ArgumentException("Invalid download file name: " + targetPath);
            }
            return fullPath;
        }

        private bool IsInsideDownloadDirectory(string fullPath)
        {
            // Normalizes the base to exactly one trailing separator, so a sibling such as
            // "C:\dl2\x" is not mistaken for a file under "C:\dl".
            string baseDir = Path.GetFullPath(downloadDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // Case-insensitive prefix test; the length test requires at least one character after
            // the separator.
            return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)
                && fullPath.Length > baseDir.Length;
        }

        private bool IsDownloadingDisabled(string url)
        {
            if (config.Enabled)
            {
                return false;
            }

            // The log gets the privacy-stripped URL, while the dialog shows the full URL to the
            // user.
            string safeUrl = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(url);
            logger.Warn("Download " + safeUrl + " was blocked by Kiosk Browser, because downloads are prohibited", null, LogType.Downloads, null);
            dialogs.ShowForbidden("Download blocked", "Download from\n\n" + url + "\nwas blocked, because downloads are prohibited.");

            return true;
        }

        private bool IsNoWriteAccess(string url)
        {
            try
            {
                // A random GUID name avoids clashing with existing files; DeleteOnClose removes
                // the probe file as soon as the stream is disposed.
                string filename = Guid.NewGuid().ToString();

                using (FileStream temp = File.Create(Path.Combine(downloadDirectory, filename), 1, FileOptions.DeleteOnClose))
                {
                }

                return false;
            }
            catch
            {
                string safeUrl = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(url);
                logger.Warn("Download " + safeUrl + " was blocked by Kiosk Browser, because the download folder " + downloadDirectory + " cannot be accessed for writing", null, LogType.Downloads, null);
                dialogs.ShowForbidden("Inaccessible folder", "Download from\n\n" + url + "\nwas blocked, because the download folder cannot be accessed for writing.");

                return true;
            }
        }

        private bool IsDownloadSizeTooBig(string url, long targetFileSizeInBytes)
        {
            if (!config.UseMaxSizeInBytes)
            {
                return false;
            }

            // Only sizes strictly above the limit are blocked; a size equal to the limit passes.
            if (targetFileSizeInBytes <= config.MaxSizeInBytes)
            {
                return false;
            }

            string humanReadableSize = GetHumanReadableFileDimension(targetFileSizeInBytes, 2);
            string maxSize = GetHumanReadableFileDimension(config.MaxSizeInBytes, 2);

            string safeUrl = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(url);
            logger.Warn("Download " + safeUrl + " was blocked by Kiosk Browser, because it's too large (" + humanReadableSize + " > " + maxSize + ")", null, LogType.Downloads, null);
            dialogs.ShowForbidden("Download too large", "Download from\n\n" + url + "\nwas blocked, because it's too large (" + humanReadableSize + " > " + maxSize + ")");

            return true;
        }

        private string GetHumanReadableFileDimension(long value, int decimalPlaces)
        {
            // Zero is handled separately because Math.Log(0) is negative infinity and would
            // produce an invalid unit index.
            if (value == 0)
            {
                return "0Byte";
            }

            string[] units = { "Byte", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };

            // Exponent is floor(log base 1024 of value). Example: 1,572,864 gives 2.06, floored to
            // 2, divisor 1,048,576, and the result is "1.50 MB".
            var exponent = Math.Floor(Math.Log(value) / Math.Log(1024));
            var divisor = Math.Pow(1024, exponent);
            return (value / divisor).ToString("F" + decimalPlaces) + " " + units[(int)exponent];
        }

        private bool IsUrlFilterTriggered(string url)
        {
            if (CanDownloadFromUrl(url))
            {
                return false;
            }

            string safeUrl = browserHelper.RemovePrivacyDataFromUrlWhenNeeded(url);
            logger.Warn("Download " + safeUrl + " was blocked by Kiosk Browser, because it's matching a blocked filter", null, LogType.Downloads, null);
            dialogs.ShowForbidden("Download blocked", "Download from\n\n" + url + "\nwas blocked, because it's matching a blocked filter.");

            return true;
        }

        public Task Initialize(DownloadsConfig initializationData)
        {
            // Runs the synchronous setup on the thread pool, so awaiting the task means setup has
            // completed.
            return Task.Run(() => InitializeSync(initializationData));
        }

        public void InitializeSync(DownloadsConfig initializationData)
        {
            config = initializationData;
            // The folder is prepared only when downloads are enabled; when disabled,
            // downloadDirectory stays null and IsDownloadingDisabled refuses requests first.
            if (config.Enabled)
            {
                string tempFile = Guid.NewGuid().ToString();
                try
                {
                    // The configured folder text goes through environment.Expand and is then made
                    // absolute.
                    downloadDirectory = Path.GetFullPath(environment.Expand(config.DownloadFolder));

                    if (!Directory.Exists(downloadDirectory))
                    {
                        Directory.CreateDirectory(downloadDirectory);
                    }

                    // Probes write access with a self-deleting file; a failure is only logged, and
                    // per-request write checks will refuse downloads later.
                    using (File.Create(Path.Combine(downloadDirectory, tempFile), 1, FileOptions.DeleteOnClose))
                    {
                    }
                }
                catch (Exception ex)
                {
                    // The random probe name is removed from the exception text so the logged
                    // message names only the folder.
                    logger.Error("Cannot create download folder and/or write to it. Please create it manually and ensure Island has write access. Error: " + ex.Message.Replace(" " + tempFile, string.Empty), null, LogType.Downloads, null);
                }
            }
            // Filters are installed whether or not downloads are enabled, and IsInitialized is set
            // last even if folder setup failed.
            setupConfiguredFilters();
            IsInitialized = true;
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            private set { isInitialized = value; }
        }

        private void DeleteFilesInDirectory()
        {
            string[] files = null;
            string[] folders = null;
            try
            {
                // A missing folder means there is nothing to clean.
                if (!Directory.Exists(DownloadDirectory))
                {
                    return;
                }

                files = Directory.GetFiles(DownloadDirectory);
                folders = Directory.GetDirectories(DownloadDirectory);
            }
            catch (Exception ex)
            {
                // If the folder cannot be listed, cleaning stops without deleting anything.
                logger.Error("Could not clean download folder: " + ex.Message, null, LogType.Downloads, null);
                return;
            }

            // Each failed deletion is logged and skipped, so one locked file does not stop the
            // rest.
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch (Exception)
                {
                    logger.Error("Could not delete file: " + file, null, LogType.Downloads, null);
                }
            }

            foreach (var dir in folders)
            {
                try
                {
                    // Subfolders are deleted recursively with their contents.
                    Directory.Delete(dir, true);
                }
                catch (Exception)
                {
                    logger.Error("Could not delete file: " + dir, null, LogType.Downloads, null);
                }
            }
        }

        bool FileExists(string path)
        {
            // Reads the download list without taking the lock itself; its caller in CreateDownload
            // already holds it. Comparison ignores case, matching the case-insensitive folder
            // check.
            return File.Exists(path)
                || downloads.Any(a => a.TargetPath.Equals(path, StringComparison.InvariantCultureIgnoreCase));
        }
        #endregion
    }
}
