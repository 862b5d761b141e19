/*
 * Defines the completion callback, which receives the job as a SiteRemoteJobBase.
 */
using GarmeVan.Modules.SiteRemote.Jobs;

namespace GarmeVan.Modules.SiteRemote
{
    public delegate void JobCompletedEventHandler(SiteRemoteJobBase job);
}
