using Dralevio.Common;
using Dralevio.Common.CollectionsAndLinq;
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    [Serializable]
    [DataContract(Name = "TorrentPeerState")]
    public class k_TorrentPeerState: IEquatable<k_TorrentPeerState>
    {
        /// <summary>
        ///     returns true if we have all the pieces of this torrent.
        /// </summary>
        [DataMember]
        public bool Complete
        {
            get;
            set;
        }

        /// <summary>
        ///     Number of bytes belonging to data (pieces) downloaded.
        /// </summary>
        [DataMember]
        public long DataBytesDownloaded
        {
            get;
            set;
        }

        /// <summary>
        ///     Number of bytes belonging to data (pieces) uploaded.<br/>
        /// </summary>
        [DataMember]
        public long DataBytesUploaded
        {
            get;
            set;
        }

        /// <summary>
        ///     Current rate of downloading data in Byte per second.
        /// </summary>
        [DataMember]
        public int DownloadSpeed
        {
            get;
            set;
        }

        /// <summary>
        ///     Returns the number of pieces that did not pass the hash check.<br/>
        /// </summary>
        [DataMember]
        public int HashFails
        {
            get;
            set;
        }

        /// <summary>
        ///     Returns a SHA-1 hash built from information containedin the meta-data.<br/>
        /// </summary>
        [DataMember]
        public string InfoHash64
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true while torrent is still doing initial seeding. When initial seeding has finished, libtorrent begins hashing pieces that are missing/corrupted in the torrent.
        /// </summary>
        [DataMember]
        public bool IsInitialSeeding
        {
            get;
            set;
        }

        /// <summary>
        /// Returns whether or not this torrent has finished checking the torrent.
        /// </summary>
        [DataMember]
        public bool IsHashChecked
        {
            get;
            set;
        }

        /// <summary>
        ///     Number of peers that don't have the whole file, that we are connected to.
        /// </summary>
        [DataMember]
        public int Leechs
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the name of the torrent.
        /// </summary>
        [DataMember]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the number of peers this torrent currently has an active connection to. This includes web seeds.
        /// </summary>
        [DataMember]
        public int OpenConnections
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a value in 0 - 100 that represents the progress of the torrent's current task.
        /// </summary>
        [DataMember]
        public double Progress
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the number of bytes used by the protocol to download.<br/>
        /// </summary>
        [DataMember]
        public long ProtocolBytesDownloaded
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the number of bytes used by the protocol to upload.<br/>
        /// </summary>
        [DataMember]
        public long ProtocolBytesUploaded
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the path to the download folder.
        /// </summary>
        [DataMember]
        public string SavePath
        {
            get;
            set;
        }

        /// <summary>
        ///     Number of accessable peers with the complete file.<br/>
        /// </summary>
        [DataMember]
        public int Seeds
        {
            get;
            set;
        }

        /// <summary>
        /// Returns a string describing the torrent's current state, suitable for displaying to an end-user.
        /// </summary>
        [DataMember]
        public string TorrentState
        {
            get;
            set;
        }

        /// <summary>
        /// Current rate of uploading data in Byte per second.
        /// </summary>
        [DataMember]
        public int UploadSpeed
        {
            get;
            set;
        }

        /// <summary>
        ///     Number of peers we are currently transferring piece-data to.<br/>
        /// </summary>
        [DataMember]
        public int UploadingTo
        {
            get;
            set;
        }

        [DataMember]
        public string CurrentTrackerId
        {
            get;
            set;
        }

        [DataMember]
        public DateTime LastTrackerUpdate
        {
            get;
            set;
        }

        #region PieceList

        [DataMember]
        public byte[] BitMap
        {
            get;
            set;
        }

        [DataMember]
        public int PieceCount
        {
            get;
            set;
        }

        #endregion PieceList

        #region PeerInfo

        [DataMember]
        public string PeerId
        {
            get;
            set;
        }

        #endregion PeerInfo

        public override bool Equals(object obj)
        {
            k_TorrentPeerState other = obj as k_TorrentPeerState;
            if (null == other)
                return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            return InfoHash64.GetHashCode();
        }

        public bool Equals(k_TorrentPeerState ak_Other)
        {
            return
                Complete == ak_Other.Complete &&
                DataBytesDownloaded == ak_Other.DataBytesDownloaded &&
                DataBytesUploaded == ak_Other.DataBytesUploaded &&
                DownloadSpeed == ak_Other.DownloadSpeed &&
                HashFails == ak_Other.HashFails &&
                InfoHash64 == ak_Other.InfoHash64 &&
                IsInitialSeeding == ak_Other.IsInitialSeeding &&
                IsHashChecked == ak_Other.IsHashChecked &&
                Leechs == ak_Other.Leechs &&
                Name == ak_Other.Name &&
                OpenConnections == ak_Other.OpenConnections &&
                Progress == ak_Other.Progress &&
                ProtocolBytesDownloaded == ak_Other.ProtocolBytesDownloaded &&
                ProtocolBytesUploaded == ak_Other.ProtocolBytesUploaded &&
                SavePath == ak_Other.SavePath &&
                Seeds == ak_Other.Seeds &&
                TorrentState == ak_Other.TorrentState &&
                UploadSpeed == ak_Other.UploadSpeed &&
                UploadingTo == ak_Other.UploadingTo &&
                CurrentTrackerId == ak_Other.CurrentTrackerId &&
                LastTrackerUpdate == ak_Other.LastTrackerUpdate &&
                PieceCount == ak_Other.PieceCount &&
                PeerId == ak_Other.PeerId &&
                BitMap.EqualsTo(ak_Other.BitMap);
        }

        public ushort CalculateProgress(int startPiece, int endPiece)
        {
            if (null == BitMap)
                throw new InvalidOperationException("Field BitMap is null");
            int downloadedPieces = 0;
            for (int i = startPiece; i <= endPiece; i++)
                if (BitMap[i] == 1)
                    downloadedPieces++;
            downloadedPieces = (int) (((float) downloadedPieces / (float) (endPiece - startPiece + 1)) * 100.0f);
            return (ushort) downloadedPieces;
        }
    }
}
