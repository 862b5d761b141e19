/*
 * Lists synchronisation error codes 0 to 7 with explicit values. None (0) is also the enum's
 * default.
 */
namespace Dralevio.Longinus.Common.SyncFolder
{
    public enum e_SyncErrors
    {
        None = 0,
        FirewallOrNatNotOpen = 1,
        ServiceNotAvailable = 2,
        TorrentStopped = 3,
        AddToTorrentFailed = 4,
        TorrentStartStopFailed = 5,
        CopyFailed = 6,
        NotEnoughDiskSpace = 7
    }
}
