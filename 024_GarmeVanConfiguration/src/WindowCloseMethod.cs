/*
 * Window close methods; the default value 0 is TerminateProcess.
 */
namespace GarmeVan.Configuration
{
    public enum WindowCloseMethod
    {
        TerminateProcess,
        WindowMessageClose,
        WindowMessageCommand
    }
}
