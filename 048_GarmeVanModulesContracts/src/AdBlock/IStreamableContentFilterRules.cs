using JsonRPC;

namespace GarmeVan.Modules.Contracts.AdBlock
{
    /// <summary>The content filter rules found for a request, handed out in portions.</summary>
    [RPC("garmeVan.adBlock.streamableContentFilterRules")]
    public interface IStreamableContentFilterRules : IStreamableResult<ContentFilterRuleResult>
    {
    }
}
