/*
 * Serializable pair of a list of integer machine ids and a double progress value; k_TorrentState
 * carries it as DistributionState.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TorrentDistributionState
    {
        [DataMember]
        public List<int> MachineIds
        {
            get;
            set;
        }

        [DataMember]
        public double Progress
        {
            get;
            set;
        }
    }
}
