/*
 * Plain mutable cookie record: each property reads and writes its own private field with no
 * validation, conversion or cross-field checks, so values such as Expired and Expires are stored
 * independently and can disagree.
 */
using System;

namespace GarmeVan.Modules.Contracts.Network
{
    public class NetworkCookie
    {
        /// <summary>
        /// String fields start null, not empty, until assigned.
        /// </summary>
        private string _comment;
        private string _commentUri;
        private bool _httpOnly;
        private bool _discard;
        private string _domain;
        private bool _expired;
        /// <summary>
        /// Expires and TimeStamp hold default(DateTime) until set, and nothing here converts
        /// between local and UTC time.
        /// </summary>
        private DateTime _expires;
        private string _name;
        private string _path;
        /// <summary>
        /// Port is kept as text rather than a number, so whatever string is assigned is stored
        /// unchanged.
        /// </summary>
        private string _port;
        private bool _secure;
        private DateTime _timeStamp;
        private string _value;
        /// <summary>
        /// Version starts at 0 until set.
        /// </summary>
        private int _version;
        public string Comment
        {
            get => _comment;
            set => _comment = value;
        }

        public string CommentUri
        {
            get => _commentUri;
            set => _commentUri = value;
        }

        public bool HttpOnly
        {
            get => _httpOnly;
            set => _httpOnly = value;
        }

        public bool Discard
        {
            get => _discard;
            set => _discard = value;
        }

        public string Domain
        {
            get => _domain;
            set => _domain = value;
        }

        public bool Expired
        {
            get => _expired;
            set => _expired = value;
        }

        public DateTime Expires
        {
            get => _expires;
            set => _expires = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Path
        {
            get => _path;
            set => _path = value;
        }

        public string Port
        {
            get => _port;
            set => _port = value;
        }

        public bool Secure
        {
            get => _secure;
            set => _secure = value;
        }

        public DateTime TimeStamp
        {
            get => _timeStamp;
            set => _timeStamp = value;
        }

        public string Value
        {
            get => _value;
            set => _value = value;
        }

        public int Version
        {
            get => _version;
            set => _version = value;
        }
    }
}
