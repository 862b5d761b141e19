/*
 * Parameterless void callback type signalling that a runtime script was disposed.
 */
namespace GarmeVan.Runtime
{
    public delegate void RuntimeScriptDisposedEventHandler();
}
