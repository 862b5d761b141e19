using Dralevio.Longinus.Common.Torrent;
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.SyncFolder
{
    [Serializable]
    [DataContract(Name = "SyncTask")]
    public class k_SyncTask
    {
        /// <summary>
        /// Directory where we want to put the synced files.
        /// </summary>
        [DataMember]
        public string DestinationDir
        {
            get; set;
        }

        /// <summary>
        /// The next possible sync time we allow. We use this to prevent errors that happen because folders with lots of files cannot be synced (download) quickly enough.
        /// </summary>
        [DataMember]
        public DateTime MinSyncTimeUtc
        {
            get; set;
        } 

        /// <summary>
        /// The sync state. Feedback that is provided to the caller of sync.
        /// </summary>
        [DataMember]
        public e_SyncTaskState State
        {
            get; set;
        }

        /// <summary>
        /// The torrent info hash of the torrent.
        ///  This provides a unique way to identify the task.
        /// </summary>
        [DataMember]
        public string TorrentInfoHash64
        {
            get; set;
        }

        /// <summary>
        /// A torrent for the folder. It describes what we would like to sync.
        /// </summary>
        [DataMember]
        public k_TorrentTask TorrentTask
        {
            get; set;
        }
    }
}
