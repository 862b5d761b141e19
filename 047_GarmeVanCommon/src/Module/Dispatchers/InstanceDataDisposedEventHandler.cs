/*
 * Contravariant callback for disposed instance data derived from SharedDispatcherInstanceDataBase.
 */
namespace GarmeVan.Common.Module.Dispatchers
{
    public delegate void InstanceDataDisposedEventHandler<in TInstanceData>(TInstanceData instanceData)
		where TInstanceData : SharedDispatcherInstanceDataBase;
}
