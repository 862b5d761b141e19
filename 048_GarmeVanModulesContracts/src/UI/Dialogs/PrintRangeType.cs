/*
 * Print range choices are numbered 0 to 3. All is zero, so it is the default.
 */
namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public enum PrintRangeType
    {
        All,
        Ranges,
        Selection,
        CurrentPage
    }
}
