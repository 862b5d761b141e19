/*
 * Signs an administrator in through Entra ID by asking a token requestor for the user, using the
 * server and registration data held by the site-remote service. The requestor's window-created and
 * interaction events are forwarded to the owner's lockout and initialized callbacks. A cancelled
 * request surfaces as OperationCanceledException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Common.User;
using GarmeVan.Modules.EntraId;
using GarmeVan.Modules.UI.Dialogs.WPF.Windows;
using GarmeVan.SiteRemote;
using Vanara.Extensions;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
  public class EntraIdLoginViewModel : BaseLoginViewModel
  {
    public EntraIdLoginViewModel(GarmeVan.Modules.Contracts.Localization.GetStringOptions stringOptions, AdministrationViewModel owner,
      GarmeVan.Modules.Contracts.Environment.IEnvironment environment = null, GarmeVan.Modules.Contracts.Localization.ILocalization localization = null,
      GarmeVan.Modules.Contracts.SiteRemote.ISiteRemote siteRemote = null, GarmeVan.Common.Contracts.IRuntime runtime = null,
      GarmeVan.Modules.Contracts.Cryptography.ICryptography cryptography = null, GarmeVan.Configuration.GarmeVanConfig config = null,
      GarmeVan.Common.Contracts.Service.IGarmeVanServiceRuntime serviceRuntime = null)
      : base(stringOptions, owner, environment, localization, siteRemote, runtime, cryptography, config, serviceRuntime)
    {
    }

    public override async Task<AdministrationRights> Login(
      CancellationToken cancellationToken)
    {
      RegistrationData registrationData = this.siteRemote.RegistrationData;
      string teamName = await this.siteRemote.GetTeamNameAsync();
      // The third settings argument is the inverse of ValidateServerCertificate, and AppTranslate
      // lets the requestor resolve its text ids through this view model's localization and
      // options.
      EntraIdTokenRequestor.Result result = await EntraIdTokenRequestor.RequestUserAsync(new EntraIdTokenRequestor.Settings(registrationData.ServerName, registrationData.Port, !registrationData.ValidateServerCertificate, new Func<string, string>(this.AppTranslate), registrationData)
      {
        TeamName = teamName,
        Logger = this.owner.Logger,
        WindowCreated = new Action<long>(this.owner.InvokeLockoutCallback),
        OnUserInteractionDetected = new Action(this.owner.InvokeInitializedCallback),
        CancellationToken = cancellationToken
      });
      if (result.IsCancelled)
        throw new OperationCanceledException();
      // Rights and user name come from the user returned by the requestor rather than from the
      // panel's UserName or Password fields.
      return new AdministrationRights(this.runtime, this.serviceRuntime, result.User.UserRights, result.User.UserName, false);
    }

    /// <summary>
    /// The panel collects no credentials itself, so the login button stays enabled regardless of
    /// user name or password.
    /// </summary>
    protected override bool CanUseLoginCommand() => true;

    string AppTranslate(string id) => this.localization.GetString(id, this.stringOptions);
  }
}
