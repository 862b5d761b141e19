using System;
using System.Runtime.Serialization;

namespace Dralevio.Longinus.Common.Torrent
{
    /// <summary>
    /// Contains general information about the peer
    /// </summary>
    [Serializable]
    [DataContract(Name = "PeerInfo")]
    public class k_TorrentPeerInfo

    {
        /// <summary>
        ///     The id of the peer. An arbitrary string that identifies the peer.
        /// </summary>
        [DataMember]
        public string Id
        {
            get;
            set;
        }

        /// <summary>
        ///     Returns the ip-address of the network interface in [dotted quad ipv4] or [ipv6] notation.
        /// </summary>
        [DataMember]
        public string LocalIP
        {
            get;
            set;
        }

        /// <summary>
        /// Contains the remote peers IPv6 address, if provided in the peer connection header.
        /// </summary>
        [DataMember]
        public string IPv6Address
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the id of the peer. This is the id the remote peer sends to us during the handshake. Some clients send their name and version as the peer id.
        /// </summary>
        [DataMember]
        public string PeerId
        {
            get;
            set;
        }

        /// <summary>
        /// Contains the peers port as used in its bittorrent ip address.
        /// </summary>
        [DataMember]
        public int Port
        {
            get;
            set;
        }

        /// <summary>
        /// The remote ip-address in the format [dotted quad ipv4] or [ipv6]
        /// </summary>
        [DataMember]
        public string RemoteIP
        {
            get;
            set;
        }
    }
}
