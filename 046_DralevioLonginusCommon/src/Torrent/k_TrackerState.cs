/*
 * Read-only tracker statistics. The constructor sets the name and the complete, incomplete,
 * downloaded and peer counts once, and the getters expose them. The data contract serializes the
 * private fields rather than the properties.
 */
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TrackerState
    {
        public long Complete
        {
            get { return ml_Complete; }
        }

        public long Downloaded
        {
            get { return ml_Downloaded; }
        }

        public long Incomplete
        {
            get { return ml_Incomplete; }
        }

        public string Name
        {
            get { return ms_Name; }
        }

        /// <summary>
        /// The argument order differs from the field declaration order: incomplete comes before
        /// downloaded here, so callers must pass them in this order.
        /// </summary>
        public k_TrackerState(string as_Name, long al_Complete, long al_Incomplete, long al_Downloaded, int ai_PeerCount)
        {
            ms_Name = as_Name;
            ml_Complete = al_Complete;
            ml_Incomplete = al_Incomplete;
            ml_Downloaded = al_Downloaded;
            mi_PeerCount = ai_PeerCount;
        }

        [DataMember] private long   ml_Complete;
        [DataMember] private long   ml_Downloaded;
        [DataMember] private long   ml_Incomplete;
        [DataMember] private string ms_Name;
        [DataMember] private int    mi_PeerCount;
    }
}
