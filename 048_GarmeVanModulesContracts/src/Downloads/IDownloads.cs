namespace GarmeVan.Modules.Contracts.Downloads
{
    using JsonRPC;
    using GarmeVan.Configuration;
    using System.Threading.Tasks;

    [RPC("garmeVan.network.downloads")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(DownloadStatus))]
    public interface IDownloads : IDelayedInitializable<DownloadsConfig>
    {
        /// <summary>
        /// Gets the directory the downloads are downloaded to
        /// </summary>
        [RPC]
        string DownloadDirectory { get; }

        /// <summary>
        /// Returns an array of all downloads
        /// </summary>
        [RPC] IDownload[] All { get; }

        /// <summary>
        /// Returns all url filters
        /// </summary>
        [RPC] RestrictedDownloadUrlFilter[] UrlFilters { get; }

        /// <summary>
        /// Triggered whenever downloads are updated
        /// </summary>
        [RPC] event DownloadUpdatedEventHandler Updated;

        /// <summary>
        /// Triggered when a new download is added to the downloads collection
        /// </summary>
        [RPC] event NewDownloadEventHandler NewDownload;

        /// <summary>
        /// Triggered when the GarmeVan user closed the current visible downloads
        /// </summary>
        [RPC] event DownloadSeenEventHandler Seen;

        /// <summary>
        /// Checks if we're allowed to download a file of the given size
        /// If files of the passed size are no longer allowed to download in the future,
        /// the downloads collection is cleared and this returns false
        /// </summary>
        /// <param name="url">The URL to download from</param>
        /// <param name="totalBytes">The total number of bytes of the item to be downloaded</param>
        [RPC]
        bool CheckCanDownload(string url, long totalBytes);

        /// <summary>
        /// Creates and starts a download
        /// </summary>
        /// <param name="url">Url of the file to download</param>
        /// <param name="fileName">File name</param>
        /// <param name="totalBytes">The total number of bytes of the file. This is the initial value that is used. It is updated automatically as soon as the download is in progress</param>
        [RPC]
        IDownload CreateDownload(string url, string fileName, long totalBytes);

        /// <summary>
        /// Removes the download from the downloads array. The array item is set to null. This does not delete the
        /// actual downloaded file
        /// </summary>
        /// <param name="sender">The download to remove</param>
        [RPC]
        void RemoveDownload(IDownload sender);

        /// <summary>
        /// Adds a URL restriction filter
        /// </summary>
        /// <param name="filter">The filter. Note that only one filter per host is allowed.
        /// If a filter for the same host has been added previously, it is overwritten</param>
        [RPC]
        void AddUrlFilter(RestrictedDownloadUrlFilter filter);

        /// <summary>
        /// Removes a url restriction filter
        /// </summary>
        /// <param name="filter">The filter to remove</param>
        [RPC]
        void RemoveUrlFilter(RestrictedDownloadUrlFilter filter);

        /// <summary>
        /// Clears the complete filter collection
        /// </summary>
        [RPC]
        void ClearUrlFilters();

        /// <summary>
        /// Checks if a download from the given url is allowed
        /// </summary>
        /// <param name="url">The url</param>
        /// <returns>True if downloads from this url are allowed</returns>
        [RPC]
        bool CanDownloadFromUrl(string url);

        /// <summary>
        /// Gets the restriction filter for a given url
        /// </summary>
        /// <param name="url">The url</param>
        /// <returns>The filter or null if there is no restriction filter for this url</returns>
        [RPC]
        RestrictedDownloadUrlFilter GetFilterForUrl(string url);

        /// <summary>
        /// Deletes all download file parts and, if configured, completed downloads
        /// from download directory
        /// </summary>
        [RPC]
        Task CleanDownloadFolderAsync();

        /// <summary>
        /// Clears all downloads
        /// </summary>
        /// <param name="deleteTemporaryOnly">
        /// 
        /// If true, only deletes temporary download part files, leaving 
        /// completed downloads intact.
        /// 
        /// If false, deletes all downloads.
        /// 
        /// Defaults to true to prevent conflicts between two or more program
        /// instances running in parallel.
        /// </param>
        [RPC]
        Task ClearAllDownloadsAsync(bool deleteTemporaryOnly = true);
    }

    public delegate void NewDownloadEventHandler(IDownload item);
}
