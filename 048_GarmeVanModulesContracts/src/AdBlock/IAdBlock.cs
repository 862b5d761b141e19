using GarmeVan.Adblock.Rules;
using GarmeVan.Configuration;

using JsonRPC;

using System.Threading.Tasks;

namespace GarmeVan.Modules.Contracts.AdBlock
{
	/// <summary>
	/// A rule set descriptor that contains attached metadata to understand
	/// an already existing rule set file.
	/// </summary>
	public class ExistingRuleSetDescriptor : AdBlockRuleSetConfig
	{
		/// <summary>
		/// The respective local file path.
		/// </summary>
		public string LocalFilePath;

		/// <summary>
		/// The last updated date.
		/// </summary>
		public System.DateTime UpdatedUtc;

		/// <summary>
		/// The expiration date.
		/// </summary>
		public System.DateTime ExpiresUtc;

		/// <summary>
		/// The version. May be <see langword="null"/>.
		/// </summary>
		public int? Version;

		/// <summary>
		/// The total or lower estimated rule count.
		/// </summary>
		public int RuleCount;
	}

	/// <summary>
	/// A result for a matching blocking rule.
	/// </summary>
	public class BlockingRuleResult
	{
		/// <summary>
		/// <see langword="true"/> when the request should be blocked.
		/// </summary>
		public bool Block;

		/// <summary>
		/// The URI to substitute the current requested URI. This only
		/// contains an absolute URI, so you may use it directly to
		/// supply the response or the network request.
		/// </summary>
		public string RewriteUri;
	}

	/// <summary>
	/// A result for a matching content filter rule.
	/// </summary>
	public class ContentFilterRuleResult
	{
		/// <summary>
		/// Content that should be used.
		/// </summary>
		public string Content;

		/// <summary>
		/// Rule content type. This describes on how the content should be treated or
		/// handled.
		/// </summary>
		public ContentFilterBodyType Type;
	}


	/// <summary>
	/// This object contains and manages adblock rule sets. An adblock rule describes how to
	/// block a request, where it's mostly to block advertisements that are embedded in websites
	/// or similar resources. A ruleset contains many rules and gets inherited or loaded as a file
	/// from update servers or provided via XML configuration.<br/>
	///
	/// An adblock rule is defined by using Adblock Plus rule syntax. This is a list of all commands:
	/// - <see href="https://help.eyeo.com/adblockplus/how-to-write-filters">How to write filters</see>
	/// - <see href="https://help.eyeo.com/adblockplus/filter-cheatsheet">Filter cheatsheet</see>
	/// - <see href="https://adblockplus.org/filter-cheatsheet">Adblock Plus filter cheatsheet</see>
	/// </summary>
	/// <remarks>
	/// This class is used to provide <see href="https://adblockplus.org/">Adblock</see> support.
	/// </remarks>
	[RPC("garmeVan.adBlock")]
	[RPCIncludeEnumInJavaScriptProxy(typeof(ContentFilterBodyType))]
	[RPCIncludeEnumInJavaScriptProxy(typeof(ResourceType))]
	public interface IAdBlock
	{
		/// <summary>
		/// Loads a new rule set and adds it to the rule set list attached to this object.
		/// </summary>
		/// <param name="descriptor">The rule set to load.</param>
		/// <returns>The existing rule set descriptor for this new loaded rule set.</returns>
		[RPC]
		Task<ExistingRuleSetDescriptor> LoadRuleSetAsync(AdBlockRuleSetConfig descriptor);

		/// <summary>
		/// Removes a loaded (external or inheritancy) rule set from this object.
		/// </summary>
		[RPC]
		void RemoveRuleSet(AdBlockRuleSetConfig descriptor);

		/// <summary>
		/// Finds blocking rules by the requested URI and applies matching using
		/// a compiled regular expression.
		/// </summary>
		[RPC]
		BlockingRuleResult[] FindBlockRules(BlockRuleRequest request);

		/// <summary>
		/// Finds the first blocking rule by the requested URI and applies
		/// matching using a compiled regular expression.
		/// </summary>
		[RPC]
		BlockingRuleResult FindBlockRule(BlockRuleRequest request);

		/// <summary>
		/// Finds content filter rules by the requested URI and applies matching using
		/// a compiled regular expression.
		/// </summary>
		[RPC]
		ContentFilterRuleResult[] FindContentFilterRules(ContentFilterRuleRequest request);

		/// <summary>
		/// Finds content filter rule as result wrapped into a stream by the requested
		/// URI and applies matching using a compiled regular expression.
		/// </summary>
		[RPC]
		IStreamableContentFilterRules FindStreamableContentFilterRules(ContentFilterRuleRequest request);

		/// <summary>
		/// Returns enumerable descriptors for all rule sets from all loaded rule sets,
		/// including inheritancy.
		/// </summary>
		[RPC]
		ExistingRuleSetDescriptor[] RuleSets { get; }

		/// <summary>
		/// Deletes all cached downloaded rule set files that are obsolete.
		/// </summary>
		[RPC]
		Task DeleteObsoleteCachedRuleSetsAsync();
	}
}
