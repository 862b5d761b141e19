/*
 * Tri-state rule option; Unset is 0, the default, and means no constraint.
 */
namespace GarmeVan.Adblock.Rules
{
	public enum ExcludeIncludeOption
	{
		Unset,
		Include,
		Exclude
	}
}
