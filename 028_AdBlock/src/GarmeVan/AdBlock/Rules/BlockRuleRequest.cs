/*
 * Describes one resource request to check against blocking rules: page and request URIs, resource
 * type, popup and third-party flags, and a site key. A rule applies only if both its option
 * settings and its URL filter accept the request.
 */
using Newtonsoft.Json;
using GarmeVan.AdBlock.Common;
using System;

namespace GarmeVan.Adblock.Rules
{
    public sealed class BlockRuleRequest : BaseRuleRequest
    {
        [JsonConverter(typeof(SafeUriConverter))]
        public Uri RequestUri;
        public bool IsPopup;
        public bool IsThirdParty;

        /// <summary>
        /// Not set by the constructor, so it stays null unless assigned or read from JSON.
        /// </summary>
        public string SiteKey;
        public ResourceType ResourceType;

        public BlockRuleRequest(Uri pageUrl, Uri requestUri, ResourceType resourceType, bool isThirdParty = false,
            bool isPopup = false)
            : base(pageUrl)
        {
            RequestUri = requestUri;
            IsPopup = isPopup;
            IsThirdParty = isThirdParty;
            ResourceType = resourceType;
        }

        public override bool IsValid
        {
            // Filters match against RequestUri, and the JSON converter can leave it null for
            // unparsable text.
            get { return RequestUri != null; }
        }

        public bool IsMatch(BlockingRule rule)
        {
            // Settings are checked before the filter runs on the request URI.
            if (!rule.Settings.IsMatch(this))
                return false;
            if (!rule.Filter.IsMatch(RequestUri))
                return false;

            return true;
        }
    }
}
