/*
 * Declares two callback types for finished and needs-cleanup notifications; each receives the
 * ISessionCleanupHandler concerned.
 */
namespace GarmeVan.Modules.Contracts.Sessions
{
    public delegate void SessionCleanupHandlerFinishedEventHandler(ISessionCleanupHandler handler);

    public delegate void SessionCleanupHandlerNeedsCleanupEventHandler(ISessionCleanupHandler handler);
}
