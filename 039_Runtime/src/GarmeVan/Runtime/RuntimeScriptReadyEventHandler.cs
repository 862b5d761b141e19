/*
 * Parameterless void callback type signalling that a runtime script is ready.
 */
namespace GarmeVan.Runtime
{
    public delegate void RuntimeScriptReadyEventHandler();
}
