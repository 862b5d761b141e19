/*
 * Callback signature reporting whether a forced cache clear is currently needed.
 */
namespace GarmeVan.Common.Contracts.Service
{
	public delegate void NeedForcedCacheClearStateChangedEventHandler(bool needForcedCacheClear);
}
