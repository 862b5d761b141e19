/*
 * Declares a callback that receives the dialog concerned as an IDialog.
 */
namespace GarmeVan.Modules.Contracts.UI.Dialogs
{
    public delegate void DialogEventHandler(IDialog dialog);
}
