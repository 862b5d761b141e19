namespace GarmeVan.Modules.Contracts.Downloads
{
    using JsonRPC;
    using System.Threading.Tasks;

    [RPC("garmeVan.network.download")]
    public interface IDownload : IRPCLifeTimeAwareInstance
    {
        /// <summary>
        /// Gets the total size of the download in bytes. If the size is not yet known, this is 0
        /// </summary>
        [RPC(CacheType = CacheType.Immutable)]
        long TotalBytes { get; }

        /// <summary>
        /// Gets the bytes that have been downloaded so far
        /// </summary>
        [RPC] long DownloadedBytes { get; }

        /// <summary>
        /// Gets the URL to download from
        /// </summary>
        [RPC(CacheType = CacheType.Immutable)]
        string DownloadURL { get; }

        /// <summary>
        /// Gets the final file name of the download
        /// </summary>
        [RPC(CacheType = CacheType.Immutable)]
        string TargetPath { get; }

        /// <summary>
        /// Gets the path to the file that is currently downloaded
        /// </summary>
        [RPC(CacheType = CacheType.Immutable)]
        string TemporaryDownloadTargetPath { get; }

        /// <summary>
        /// Gets the file name of the download
        /// </summary>
        [RPC(CacheType = CacheType.Immutable)]
        string FileName { get; }

        /// <summary>
        /// Returns the time stamp of the last modification of the download. Only valid for completed downloads.
        /// </summary>
        [RPC]
        long LastModifiedDateTicks { get; }

        /// <summary>
        /// Gets the download speed
        /// </summary>
        [RPC]
        long BytesPerSecond { get; }

        /// <summary>
        /// Gets the download status
        /// </summary>
        [RPC]
        DownloadStatus Status { get; }

        /// <summary>
        /// Deletes any download fragments
        /// </summary>
        /// <param name="deleteTemporaryOnly">
        /// 
        /// If true, only deletes temporary files, leaving previously completed downloads intact.
        /// 
        /// If false, deletes all downloads
        /// 
        /// </param>
        [RPC]
        Task DeleteFragmentsAsync(bool deleteTemporaryOnly = false);

        /// <summary>
        /// Triggered whenever properties of the download change (download speed, size, ...)
        /// </summary>
        [RPC]
        event DownloadUpdatedEventHandler Updated;

        /// <summary>
        /// Triggered when the download is finished
        /// </summary>
        [RPC]
        event DownloadUpdatedEventHandler Completed;

        /// <summary>
        /// Triggered when the download is canceled by the user
        /// </summary>
        [RPC]
        event DownloadUpdatedEventHandler Cancelled;

        /// <summary>
        /// Triggered when the GarmeVan user closed the current visible downloads
        /// </summary>
        [RPC]
        event DownloadSeenEventHandler Seen;

        /// <summary>
        /// Marks the download as seen
        /// </summary>
        [RPC]
        void MarkAsSeen();

        /// <summary>
        /// Cancels the download if it's in progress
        /// </summary>
        [RPC]
        void Cancel();

        /// <summary>
        /// Report progress (internal)
        /// </summary>
        /// <param name="totalDownloadedBytes">The total number of bytes
        /// that have been downloaded</param>
        [RPC]
        void ReportProgress(long totalDownloadedBytes);

        /// <summary>
        /// Report download completed (internal)
        /// </summary>
        [RPC]
        void ReportCompleted();

        /// <summary>
        /// Report download interrupted (internal)
        /// </summary>
        [RPC]
        void ReportInterrupted();
    }

    public enum DownloadStatus
    {
        Progressing,
        Completed,
        Cancelled,
        Interrupted,
    }

    public delegate void DownloadUpdatedEventHandler(IDownload item);

    public delegate void DownloadSeenEventHandler(IDownload item);
}
