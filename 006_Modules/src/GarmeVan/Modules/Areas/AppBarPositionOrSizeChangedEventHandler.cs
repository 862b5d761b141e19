/*
 * Takes no arguments, so handlers must look up the new app bar position or size themselves.
 */
namespace GarmeVan.Modules.Areas
{
    public delegate void AppBarPositionOrSizeChangedEventHandler();
}
