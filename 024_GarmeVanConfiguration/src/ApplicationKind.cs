/*
 * Names the kinds of application a configuration entry can describe.
 */
namespace GarmeVan.Configuration
{


    public enum ApplicationKind
    {
        Executable,
        Html,
        NodeJs,
        ScriptUi,
        Uwp,
        Electron
    }
}
