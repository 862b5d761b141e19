/*
 * Data contract that combines a torrent's distribution state and its info; k_TorrentDetailState
 * extends it with per-machine peer states.
 */
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TorrentState
    {
        [DataMember]
        public k_TorrentDistributionState DistributionState
        {
            get;
            set;
        }

        [DataMember]
        public k_TorrentInfo TorrentInfo
        {
            get;
            set;
        }
    }
}
