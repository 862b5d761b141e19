/*
 * Extends the torrent state with per-machine peer states, stored as a list of integer-keyed pairs.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TorrentDetailState: k_TorrentState
    {
        [DataMember]
        public List<KeyValuePair<int, k_TorrentPeerState>> MachineStates
        {
            get;
            set;
        }
    }
}
