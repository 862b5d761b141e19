/*
 * Collects settings for one outgoing request: method, connection group, headers, credentials,
 * connection flags, timeout, decompression, content type and encoding, and a body given as text or
 * bytes. Every property passes straight through to a private field with no checks. Most flags and
 * the timeout are nullable, so a null value stays distinct from an explicit false or zero. All
 * reference-typed settings, including the header dictionary, start null.
 */
using System.Net;


namespace GarmeVan.Modules.Contracts.Network
{
    public class NetworkFetchOptions
    {
        /// <summary>
        /// Method has no default and stays null until assigned.
        /// </summary>
        private string _method;
        private string _connectionGroupName;
        /// <summary>
        /// Headers starts null, so a dictionary must be assigned before any header can be added.
        /// Each header is stored under a string key beside its own Name, and nothing keeps the two
        /// equal.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, NetworkHeader> _headers;
        /// <summary>
        /// Credentials stays null until set, and it is stored independently of
        /// UseDefaultCredentials.
        /// </summary>
        private NetworkRequestCredentials _credentials;
        private bool? _useDefaultCredentials;
        private bool? _preAuthenticate;
        /// <summary>
        /// Timeout takes any int with no range check, so zero or negative values are stored as
        /// given.
        /// </summary>
        private int? _timeout;
        private bool? _keepAlive;
        private bool? _allowAutoRedirect;
        private bool? _allowWriteStreamBuffering;
        private bool? _allowReadStreamBuffering;
        private bool? _pipelined;
        private bool? _unsafeAuthenticatedConnectionSharing;
        private bool? _sendChunked;
        /// <summary>
        /// DecompressionMethods is the System.Net flags enum, so several methods can be combined
        /// with a bitwise or in one value.
        /// </summary>
        private DecompressionMethods? _automaticDecompression;
        private string _contentEncoding;
        private string _contentType;
        /// <summary>
        /// TextContent and BufferContent are separate fields, and nothing here stops both from
        /// being set at once.
        /// </summary>
        private string _textContent;
        private byte[] _bufferContent;
        public string Method
        {
            get => _method;
            set => _method = value;
        }

        public string ConnectionGroupName
        {
            get => _connectionGroupName;
            set => _connectionGroupName = value;
        }

        public System.Collections.Generic.Dictionary<string, NetworkHeader> Headers
        {
            get => _headers;
            set => _headers = value;
        }

        public NetworkRequestCredentials Credentials
        {
            get => _credentials;
            set => _credentials = value;
        }

        public bool? UseDefaultCredentials
        {
            get => _useDefaultCredentials;
            set => _useDefaultCredentials = value;
        }

        public bool? PreAuthenticate
        {
            get => _preAuthenticate;
            set => _preAuthenticate = value;
        }

        public int? Timeout
        {
            get => _timeout;
            set => _timeout = value;
        }

        public bool? KeepAlive
        {
            get => _keepAlive;
            set => _keepAlive = value;
        }

        public bool? AllowAutoRedirect
        {
            get => _allowAutoRedirect;
            set => _allowAutoRedirect = value;
        }

        public bool? AllowWriteStreamBuffering
        {
            get => _allowWriteStreamBuffering;
            set => _allowWriteStreamBuffering = value;
        }

        public bool? AllowReadStreamBuffering
        {
            get => _allowReadStreamBuffering;
            set => _allowReadStreamBuffering = value;
        }

        public bool? Pipelined
        {
            get => _pipelined;
            set => _pipelined = value;
        }

        public bool? UnsafeAuthenticatedConnectionSharing
        {
            get => _unsafeAuthenticatedConnectionSharing;
            set => _unsafeAuthenticatedConnectionSharing = value;
        }

        public bool? SendChunked
        {
            get => _sendChunked;
            set => _sendChunked = value;
        }

        public DecompressionMethods? AutomaticDecompression
        {
            get => _automaticDecompression;
            set => _automaticDecompression = value;
        }

        public string ContentEncoding
        {
            get => _contentEncoding;
            set => _contentEncoding = value;
        }

        public string ContentType
        {
            get => _contentType;
            set => _contentType = value;
        }

        public string TextContent
        {
            get => _textContent;
            set => _textContent = value;
        }

        public byte[] BufferContent
        {
            get => _bufferContent;
            set => _bufferContent = value;
        }
    }
}
