/*
 * Callback type for the Removing and Removed events of IResource. It receives the affected
 * resource.
 */
namespace GarmeVan.Modules.Contracts.Resources
{
    public delegate void ResourceRemovedEventHandler(IResource resource);
}
