/*
 * Login dialog that returns a LoginDialogResult and is bound to the default session. Null settings
 * become an empty LoginDialogSettings.
 */
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Sessions;
using GarmeVan.Modules.UI.Dialogs.Base;
using GarmeVan.Modules.Contracts.UI.Dialogs;

namespace GarmeVan.Modules.UI.Dialogs.Electron
{
  public class Login : ResultDialog<LoginDialogResult>, ILoginDialog
  {
    private readonly LoginDialogSettings _settings;

    public Login(GarmeVan.Modules.Contracts.Sessions.ISessions sessions, GarmeVanConfig config,
      LoginDialogSettings settings) : base("__system/sk-login", config)
    {
      _settings = settings ?? new LoginDialogSettings();
      BindToSession(sessions.Default);
    }


    /// <summary>
    /// Normalizes the result before the base close logic: a null result becomes a new one, and
    /// Unknown becomes Cancel. So a dialog closed without an answer reports Cancel, not Unknown.
    /// </summary>
    protected override void OnClose(ref LoginDialogResult result)
    {
      result = result ?? new LoginDialogResult();
      if (result.CloseResult == DialogCloseResult.Unknown)
        result.CloseResult = DialogCloseResult.Cancel;
      base.OnClose(ref result);
    }

    public LoginDialogSettings Settings => _settings;
  }
}
