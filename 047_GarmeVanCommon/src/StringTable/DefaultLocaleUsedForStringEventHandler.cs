/*
 * Callback receiving a string id and the locale used for it.
 */
namespace GarmeVan.Common.StringTable
{
	public delegate void DefaultLocaleUsedForStringEventHandler(string id, string locale);
}
