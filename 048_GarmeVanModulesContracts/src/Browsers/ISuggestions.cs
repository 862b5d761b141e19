/*
 * Fetches suggestions for a query and language asynchronously over RPC, exposing SuggestionType to
 * the JavaScript proxy.
 */
using JsonRPC;
using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.Browsers
{
    [RPC("garmeVan.browsers.suggestions")]
    [RPCIncludeEnumInJavaScriptProxy(typeof(SuggestionType))]
    public interface ISuggestions
    {
        [RPC(CacheType.DefaultAllow)]
        Task<Suggestion[]> Get(string query, string language);
    }
}
