/*
 * Declares a parameterless, void callback type for session-ending notifications.
 */
namespace GarmeVan.Modules.Contracts.Sessions
{
    public delegate void SessionEndingEventHandler();
}
