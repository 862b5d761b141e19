using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Common.Torrent
{
    /// <summary>
    /// Interface for a generic torrent tracker
    /// </summary>
    public interface ITorrentTracker : IDisposable
    {
        Boolean StartTorrent(Byte[] ak_TorrentBytes);
        Boolean StopTorrent(Byte[] ak_TorrentBytes);

        IEnumerable<k_TrackerState> State { get; }
    }
}
