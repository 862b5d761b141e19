/*
 * Serializable description of a torrent to run: a download directory, running, overwrite and sync
 * flags, and the raw torrent bytes. The copy constructor and Clone each produce a new task with
 * the same five values, and the full constructor sets all five from arguments.
 */
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    [Serializable]
    [DataContract(Name = "TorrentTask")]
    public class k_TorrentTask: ICloneable
    {
        public k_TorrentTask()
        {
        }

        /// <summary>
        /// Does the same copy as Clone but returns the concrete type without a cast, and throws
        /// ArgumentNullException for a null source.
        /// </summary>
        public k_TorrentTask(k_TorrentTask ak_Task)
        {
            if (null == ak_Task)
                throw new ArgumentNullException("ak_Task");
            DownloadDir = ak_Task.DownloadDir;
            IsRunning = ak_Task.IsRunning;
            Overwrite = ak_Task.Overwrite;
            Sync = ak_Task.Sync;
            // The array reference is shared, not duplicated. Changing the bytes through one task
            // changes them in the copy too.
            TorrentBytes = ak_Task.TorrentBytes;
        }

        public k_TorrentTask(string downloadDir, bool isRunning, bool overwrite, bool sync, byte[] torrentBytes)
        {
            DownloadDir = downloadDir;
            IsRunning = isRunning;
            Overwrite = overwrite;
            Sync = sync;
            TorrentBytes = torrentBytes;
        }

        [DataMember]
        public string DownloadDir
        {
            get;
            set;
        }

        [DataMember]
        public bool IsRunning
        {
            get;
            set;
        }

        [DataMember]
        public bool Overwrite
        {
            get;
            set;
        }

        [DataMember]
        public bool Sync
        {
            get;
            set;
        }

        [DataMember]
        public byte[] TorrentBytes
        {
            get;
            set;
        }

        /// <summary>
        /// Shallow clone. The new task shares the same TorrentBytes array, so only the four scalar
        /// and string values are independent.
        /// </summary>
        public object Clone()
        {
            return new k_TorrentTask()
            {
                DownloadDir = DownloadDir,
                IsRunning   = IsRunning,
                Overwrite   = Overwrite,
                Sync        = Sync,
                TorrentBytes = TorrentBytes,
            };
        }
    }
}
