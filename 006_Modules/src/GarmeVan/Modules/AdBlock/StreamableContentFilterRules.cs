using JsonRPC;
using GarmeVan.Modules.Contracts.AdBlock;

namespace GarmeVan.Modules.AdBlock
{
    /// <summary>The content filter rules found for a request, handed to the caller in portions.</summary>
    public class StreamableContentFilterRules : StreamableResult<ContentFilterRuleResult>, IStreamableContentFilterRules
    {
        public StreamableContentFilterRules(ContentFilterRuleResult[] rules) : base(rules)
        {
        }
    }
}
