namespace GarmeVan.Modules.Sessions
{
    /// <summary>
    /// A cleanup handler provided for another party: when the session's end times out before its cleanup was scheduled,
    /// the session starts its cleanup and stops waiting for it.
    /// </summary>
    public class ExternalProvidedSessionCleanupHandler : SessionCleanupHandler
    {
        public ExternalProvidedSessionCleanupHandler(Session session, string name, int priority) : base(session, name, priority)
        {
        }
    }
}
