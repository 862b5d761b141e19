/*
 * Describes one folder sync task for JSON transport: target directory, earliest sync time, current
 * state, a torrent info hash string and a TorrentTask. Each property passes straight through to
 * its backing field without checks, so nulls and any state value are accepted as given.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dralevio.Longinus.Common.SyncFolder;

namespace Dralevio.Longinus.Client.Net.WebSockets.JsonRpc
{
    [JsonObject]
    public class SyncTask
    {
        private string _destinationDir;
        private DateTimeOffset _minSyncTime;
        private e_SyncTaskState _state;
        private string _torrentInfoHash64;
        private TorrentTask _torrentTask;

        public SyncTask()
        {
        }

        [JsonProperty( PropertyName = "destinationDir" )]
        public string DestinationDir
        {
            get { return _destinationDir; }
            set { _destinationDir = value; }
        }

        /// <summary>
        /// Holds DateTimeOffset.MinValue when never set, which is also what a missing JSON value
        /// leaves, since the constructor assigns nothing.
        /// </summary>
        [JsonProperty( PropertyName = "minSyncTime" )]
        [JsonConverter( typeof( IsoDateTimeConverter ) )]
        public DateTimeOffset MinSyncTime
        {
            get { return _minSyncTime; }
            set { _minSyncTime = value; }
        }

        [JsonProperty( PropertyName = "state" )]
        public e_SyncTaskState State
        {
            get { return _state; }
            set { _state = value; }
        }

        [JsonProperty( PropertyName = "torrentInfoHash64" )]
        public string TorrentInfoHash64
        {
            get { return _torrentInfoHash64; }
            set { _torrentInfoHash64 = value; }
        }

        [JsonProperty( PropertyName = "torrentTask" )]
        public TorrentTask TorrentTask
        {
            get { return _torrentTask; }
            set { _torrentTask = value; }
        }
    }
}
