/*
 * Targets for a navigate action; the default value 0 is NewTab.
 */
namespace GarmeVan.Configuration
{
    public enum NavigateActionTarget
    {
        NewTab,
        NewWindow,
        UseActiveTab
    }
}
