/*
 * Pairs a page URI with matching checks for both rule kinds. In each check, the rule's own
 * Settings must accept the request before the rule's URL filter or domain lists are consulted.
 */
namespace GarmeVan.Adblock.Rules
{
    public sealed class ContentFilterRuleRequest : BaseRuleRequest
    {
        public ContentFilterRuleRequest(System.Uri pageUrl)
            : base(pageUrl)
        {
        }

        public override bool IsValid
        {
            get
            {
                return this.PageUri != null;
            }
        }
        public bool IsMatch(BlockingRule rule)
        {
            if (!rule.Settings.IsMatch(this))
            {
                return false;
            }
            if (!rule.Filter.IsMatch(this.PageUri))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Unlike the BlockingRule overload, this tests the rule's domain lists against the page
        /// host rather than matching the full page URL.
        /// </summary>
        public bool IsMatch(ContentFilterRule rule)
        {
            if (!rule.Settings.IsMatch(this))
            {
                return false;
            }
            if (!rule.MatchesDomains(this.PageUri))
            {
                return false;
            }
            return true;
        }
    }
}
