using System;
using System.Collections.Generic;
using System.Net;

namespace GarmeVan.Modules.Contracts.Network
{
    public class NetworkResponse
    {
        private readonly byte[] _BufferContent;

        /// <summary>
        /// Gets the text content from the response if the encoding was successfully detected, otherwise <c>Null</c>
        /// </summary>
        public string TextContent
        {
            get { return this._TextContent; }
        }

        private readonly string _TextContent;

        /// <summary>
        /// Gets the raw content of response as byte array, will be null when encoding was detected
        /// </summary>
        public byte[] BufferContent
        {
            get
            {
                return this._BufferContent;
            }
        }

        /// <summary>
        /// Get whether the server was mutual authenticated
        /// </summary>
        public bool IsMutuallyAuthenticated
        {
            get
            {
                return this._IsMutuallyAuthenticated;
            }
        }

        private readonly bool _IsMutuallyAuthenticated;

        /// <summary>
        /// Gets the collection of cookies found in the headers.
        /// </summary>
        public NetworkCookie[] Cookies
        {
            get { return this._Cookies; }
        }

        private readonly NetworkCookie[] _Cookies;

        /// <summary>
        /// Gets all headers found in the response
        /// </summary>
        public Dictionary<string, NetworkHeader> Headers
        {
            get
            {
                return this._Headers;
            }
        }

        private readonly Dictionary<string, NetworkHeader> _Headers;

        /// <summary>
        /// Gets whether response has headers
        /// </summary>
        public bool SupportsHeaders
        {
            get
            {
                return this._SupportsHeaders;
            }
        }

        private readonly bool _SupportsHeaders;

        /// <summary>
        /// Gets the length of the content received.
        /// </summary>
        public long ContentLength
        {
            get { return this._ContentLength; }
        }

        private readonly long _ContentLength;

        /// <summary>
        /// Gets the encoding of the response content
        /// </summary>
        public string ContentEncoding
        {
            get { return this._ContentEncoding; }
        }

        private readonly string _ContentEncoding;

        /// <summary>
        /// Gets the content type of the response.
        /// </summary>
        public string ContentType
        {
            get { return this._ContentType; }
        }

        private readonly string _ContentType;

        /// <summary>
        /// Gets charset of the provided content.
        /// </summary>
        public string CharacterSet
        {
            get { return this._CharacterSet; }
        }

        private readonly string _CharacterSet;
        /// <summary>
        /// Gets the name and version of the server that sent the response
        /// </summary>
        public string Server
        {
            get
            {
                return this._Server;
            }
        }
        private readonly string _Server;
        /// <summary>
        /// Gets the date and time at which the content was last modified
        /// </summary>
        public DateTime LastModified
        {
            get { return this._LastModified; }
        }
        private readonly DateTime _LastModified;

        /// <summary>
        /// Gets the status of the response
        /// </summary>
        public HttpStatusCode StatusCode
        {
            get
            {
                return this._StatusCode;
            }
        }

        /// <summary>
        /// Gets the status description of the response
        /// </summary>
        public string StatusDescription
        {
            get
            {
                return this._StatusDescription;
            }
        }
        private readonly HttpStatusCode _StatusCode;
        private readonly string _StatusDescription;

        public NetworkResponse(WebResponse webResponse)
        {
            this._IsMutuallyAuthenticated = webResponse.IsMutuallyAuthenticated;
            this._ContentType = webResponse.ContentType;
            this._ContentLength = webResponse.ContentLength;
            this._IsMutuallyAuthenticated = webResponse.IsMutuallyAuthenticated;
            this._SupportsHeaders = webResponse.SupportsHeaders;
            this._Headers = this._SupportsHeaders ? ToHeaders(webResponse.Headers) : new Dictionary<string, NetworkHeader>();

            if (webResponse is HttpWebResponse httpWebRequest)
            {
                this._Cookies = ToCookies(httpWebRequest.Cookies);

                this._Server = httpWebRequest.Server;
                this._ContentEncoding = httpWebRequest.ContentEncoding;
                this._CharacterSet = httpWebRequest.CharacterSet;
                this._LastModified = httpWebRequest.LastModified;
                this._StatusCode = httpWebRequest.StatusCode;
                this._StatusDescription = httpWebRequest.StatusDescription;
            }
        }

        public NetworkResponse(WebResponse response, string textContent) : this(response)
        {
            this._TextContent = textContent;
        }

        public NetworkResponse(WebResponse response, byte[] bufferContent) : this(response)
        {
            this._BufferContent = bufferContent;
        }

        public static Dictionary<string, NetworkHeader> ToHeaders(WebHeaderCollection collection)
        {
            var result = new Dictionary<string, NetworkHeader>();

            foreach (string name in collection)
            {
                var networkHeader = new NetworkHeader
                {
                    Name = name,
                    Values = collection.GetValues(name)
                };
                
                result.Add(name, networkHeader);
            }

            return result;
        }

        public static NetworkCookie[] ToCookies(CookieCollection collection)
        {
            var result = new List<NetworkCookie>();

            foreach (Cookie cookie in collection)
            {
                var networkCookie = new NetworkCookie
                {
                    Comment = cookie.Comment,
                    CommentUri = cookie.CommentUri?.ToString(),
                    Discard = cookie.Discard,
                    Domain = cookie.Domain,
                    Expired = cookie.Expired,
                    Expires = cookie.Expires,
                    HttpOnly = cookie.HttpOnly,
                    Name = cookie.Name,
                    Path = cookie.Path,
                    Port = cookie.Port,
                    Secure = cookie.Secure,
                    TimeStamp = cookie.TimeStamp,
                    Value = cookie.Value,
                    Version = cookie.Version
                };
                result.Add(networkCookie);
            }

            return result.ToArray();
        }
    }
}
