/*
 * Serializable identification of a torrent by its info hash string and a name, carried inside
 * k_TorrentState.
 */
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    [DataContract]
    public class k_TorrentInfo
    {
        [DataMember]
        public string InfoHash64
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }
    }
}
