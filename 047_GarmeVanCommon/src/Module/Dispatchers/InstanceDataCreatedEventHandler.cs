/*
 * Contravariant callback for created instance data derived from SharedDispatcherInstanceDataBase.
 */
namespace GarmeVan.Common.Module.Dispatchers
{
    public delegate void InstanceDataCreatedEventHandler<in TInstanceData>(TInstanceData instanceData)
		where TInstanceData : SharedDispatcherInstanceDataBase;
}
