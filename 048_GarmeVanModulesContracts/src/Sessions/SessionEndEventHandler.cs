/*
 * Declares a parameterless, void callback type for session-end notifications.
 */
namespace GarmeVan.Modules.Contracts.Sessions
{
    public delegate void SessionEndEventHandler();
}
