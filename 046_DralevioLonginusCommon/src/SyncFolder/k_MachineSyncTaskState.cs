/*
 * Adds a torrent info hash string to the inherited sync task state, serialized under the contract
 * name MachineSyncTaskState.
 */
using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.SyncFolder
{
    [Serializable]
    [DataContract(Name = "MachineSyncTaskState")]
    public class k_MachineSyncTaskState: k_SyncTaskState
    {
        [DataMember]
        public string TorrentInfoHash64
        {
            get;
            set;
        }
    }
}
