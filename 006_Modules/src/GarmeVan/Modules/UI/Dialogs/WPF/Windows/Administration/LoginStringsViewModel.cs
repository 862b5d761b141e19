/*
 * Exposes the localized labels, placeholders and messages of the login panels as bindable
 * properties. Each getter passes a TXT marker to Translate on every read, so nothing is cached and
 * text follows the current localization and string options.
 */
using GarmeVan.Common.Contracts;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.UI.Dialogs.Base;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
  public class LoginStringsViewModel : GarmeVanWindowViewModelBase
  {
    /// <summary>
    /// Built by BaseLoginViewModel with the same environment, localization and options as the
    /// owning panel, so both resolve text the same way.
    /// </summary>
    public LoginStringsViewModel(IEnvironment environment, ILocalization localization, GetStringOptions stringOptions)
      : base(environment, localization, stringOptions)
    {
    }

    public string PlaceholderPassword => this.Translate("<TXT id=\"Window_Login_PlaceholderPassword\"/>");

    public string PlaceholderUserName => this.Translate("<TXT id=\"Window_Login_PlaceholderUserName\"/>");

    public string Login => this.Translate("<TXT id=\"Window_Login_LoginButton\"/>");

    /// <summary>
    /// Password here is caption text, unrelated to the SecureString Password on the login view
    /// models.
    /// </summary>
    public string Password => this.Translate("<TXT id=\"Window_Login_PasswordButton\"/>");

    public string LoginModeSiteRemoteNotAvailable => this.Translate("<TXT id=\"Window_Login_LoginModeSiteRemoteNotAvailable\"/>");

    public string LoginModeSiteRemote => this.Translate("<TXT id=\"Window_Login_LoginModeSiteRemote\"/>");

    public string LoginModeSiteRemoteEntraId => this.Translate("<TXT id=\"Window_Login_LoginModeSiteRemote\"/>");

    public string SiteRemotePassword => this.Translate("<TXT id=\"Window_Login_LoginModeSiteRemotePassword\"/>");

    public string SiteRemoteEntraId => this.Translate("<TXT id=\"Window_Login_LoginModeSiteRemoteEntraId_Button\"/>");

    public string LocalAdminPassword => this.Translate("<TXT id=\"Window_Login_LoginModeLocalAdminPassword\"/>");

    public string LoginModeGarmeVan => this.Translate("<TXT id=\"Window_Login_LoginModeGarmeVan\"/>");

    public string LoginModeLocalAdmin => this.Translate("<TXT id=\"Window_Login_LoginModeLocalAdmin\"/>");

    /// <summary>
    /// WrongCredentials and GenericWebException hold message text rather than control labels.
    /// </summary>
    public string WrongCredentials => this.Translate("<TXT id=\"Window_Login_WrongCredentials\"/>");

    public string GenericWebException => this.Translate("<TXT id=\"Window_Login_GenericWebException\"/>");
  }
}
