/*
 * Base for requests checked against rules. It holds the page URI, which is serialized through
 * SafeUriConverter, and leaves the validity test to subclasses.
 */
using Newtonsoft.Json;
using GarmeVan.AdBlock.Common;
using System;

namespace GarmeVan.Adblock.Rules
{
    public abstract class BaseRuleRequest
    {
        [JsonConverter(typeof(SafeUriConverter))]
        public Uri PageUri;

        public abstract bool IsValid { get; }

        protected BaseRuleRequest(Uri pageUrl)
        {
            PageUri = pageUrl;
        }

        /// <summary>
        /// Returns null rather than throwing on relative or malformed text.
        /// </summary>
        public static Uri SafeGetUri(string url)
        {
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri))
                return uri;
            return null;
        }
    }
}
