using System;
using System.Collections.Generic;

namespace Dralevio.Longinus.Common.Torrent
{
    /// <summary>
    /// Interface for a generic torrent client
    /// </summary>
    public interface ITorrentClient : IDisposable
    {
        void AddTorrent(Byte[] ak_TorrentBytes, String as_SavePath);
        /// <summary>
        /// Adds the given peers to the torrent identified by the info hash. 
        /// </summary>
        /// <param name="as_InfoHash64">Target torrent in Base64 encoded string</param>
        /// <param name="ak_IdUriPairs">Peers as list of Id/Uri pairs</param>
        /// <returns>Count of added peers</returns>
        Int32 AddPeers(String as_InfoHash64, IEnumerable<KeyValuePair<String, Uri>> ak_IdUriPairs);
        /// <summary>
        /// Removes the torrent if it has one...
        /// </summary>
        /// <returns>true if a torrent was removed, false otherwise</returns>
        Boolean RemoveTorrent(String as_InfoHash64);
        /// <summary>
        /// Starts the torrent if it has one...
        /// </summary>
        /// <returns>true if the torrent could be started, false otherwise</returns>
        Boolean StartTorrent(String as_InfoHash64);

        /// <summary>
        /// Stops the torrent if it has one...
        /// </summary>
        /// <returns>true if the torrent could be stopped, false otherwise</returns>
        Boolean StopTorrent(String as_InfoHash64);

        /// <summary>
        /// Checks whether the torrent identified by the given info hash exists or not...
        /// </summary>
        bool HasTorrent(String as_InfoHash64);
        Int32 NetworkPort { get; }
        /// <summary>
        /// Starts an integrity-hash on the client and waits the given time for the
        /// client to finish. If the client has not finished after the timeout passed, an exception is thrown.
        /// </summary>
        void CheckHash(String as_InfoHash64, Boolean ab_CheckDirectoryIntegrity, TimeSpan ar_Timeout);

        k_TorrentPeerState GetState(string infoHash64, int timeoutInMs);
        /// <summary>
        /// Returns the torrent state as a collection of <see cref="k_TorrentPeerState"/>
        /// </summary>
        IEnumerable<k_TorrentPeerState> State { get; }
        /// <summary>
        /// Returns the count of torrents managed by the torrent client
        /// </summary>
        Int32 TorrentCount { get; }
    }

    public enum TorrentClientState
    {
        Stopped,
        Paused,
        Downloading,
        Seeding,
        Hashing,
        Stopping,
        Error
    }
}
