/*
 * Icons are numbered 0 to 6 in order. None is zero, so it is the default.
 */
namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public enum MessageBoxIcon
    {
        None,
        Warning,
        Error,
        Question,
        Forbidden,
        Window,
        Information
    }
}
