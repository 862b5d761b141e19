/*
 * Defines a parameterless callback used to signal that a script is cancelled.
 */
namespace GarmeVan.Modules.SiteRemote.Jobs
{
    public delegate void CancelScriptEventHandler();
}
