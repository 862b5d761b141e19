/*
 * Enumerates four kinds of content filter rule body, from element hiding to snippets.
 */
namespace GarmeVan.Adblock.Rules
{
	public enum ContentFilterBodyType
	{
		ElementHiding,
		ElementHidingEmulation,
		ElementHidingException,
		SnippetFilter
	}
}
