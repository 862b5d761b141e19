/*
 * HTML dialog that closes with a DialogCloseResult and keeps the settings object it was built
 * with.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.UI.Dialogs.Base;
using GarmeVan.Modules.Contracts.UI.Dialogs;


namespace GarmeVan.Modules.UI.Dialogs.Electron
{
  public class HtmlDialog : ResultDialog<DialogCloseResult>, IHtmlDialog
  {
    private readonly HtmlDialogSettings _settings;

    /// <summary>
    /// The settings come from the container's Create call, and the dialog is tied to the default
    /// session.
    /// </summary>
    public HtmlDialog(GarmeVan.Modules.Contracts.Sessions.ISessions sessions, GarmeVanConfig config, HtmlDialogSettings settings) : base("__system/sk-htmldialog", config)
    {
      _settings = settings;
      BindToSession(sessions.Default);
    }

    public HtmlDialogSettings Settings => _settings;
  }
}
