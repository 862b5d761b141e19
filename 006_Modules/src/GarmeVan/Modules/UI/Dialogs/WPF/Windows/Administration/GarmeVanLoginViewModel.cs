/*
 * Checks a typed password against the site-remote master password and against hashed passwords
 * stored in the configuration, mapping the first match to a login level. The user name is fixed,
 * so the inherited command rule only waits for a password. Login finishes synchronously and wraps
 * its result in a completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using GarmeVan.Common.Contracts;
using GarmeVan.Common.Contracts.Service;
using GarmeVan.Configuration;
using GarmeVan.Modules.Contracts.Cryptography;
using GarmeVan.Modules.Contracts.Environment;
using GarmeVan.Modules.Contracts.Localization;
using GarmeVan.Modules.Contracts.SiteRemote;
using Vanara.Extensions;
using DerivedKeyInfo = GarmeVan.Modules.Contracts.Cryptography.DerivedKeyInfo;

namespace GarmeVan.Modules.UI.Dialogs.WPF.Windows.Administration
{
  public class GarmeVanLoginViewModel : BaseLoginViewModel
  {
    public GarmeVanLoginViewModel(GarmeVan.Modules.Contracts.Localization.GetStringOptions stringOptions, AdministrationViewModel owner,
      GarmeVan.Modules.Contracts.Environment.IEnvironment environment = null, GarmeVan.Modules.Contracts.Localization.ILocalization localization = null,
      GarmeVan.Modules.Contracts.SiteRemote.ISiteRemote siteRemote = null, GarmeVan.Common.Contracts.IRuntime runtime = null,
      GarmeVan.Modules.Contracts.Cryptography.ICryptography cryptography = null, GarmeVan.Configuration.GarmeVanConfig config = null,
      GarmeVan.Common.Contracts.Service.IGarmeVanServiceRuntime serviceRuntime = null)
      : base(stringOptions, owner, environment, localization, siteRemote, runtime, cryptography, config, serviceRuntime)
    {
    }

    public override string UserName
    {
      // The setter discards input, so Reset and bindings cannot change this name.
      get => "GarmeVanAdmin";
      set
      {
      }
    }

    /// <summary>
    /// Switching to local-admin login is offered only while this panel is active and the
    /// configuration allows it; any null link in the config chain yields false.
    /// </summary>
    public bool CanSwitchToLocalAdminLogin => (this.config != null && this.config.Security != null && this.config.Security.Password != null && this.config.Security.Password.AllowLocalAdminLogin) && this.IsActive;

    public override bool IsActive
    {
      get => base.IsActive;
      set
      {
        base.IsActive = value;
        // CanSwitchToLocalAdminLogin depends on IsActive, so its binding is refreshed here.
        this.OnPropertyChanged(nameof (CanSwitchToLocalAdminLogin));
      }
    }

    public override Task<AdministrationRights> Login(
      CancellationToken cancellationToken)
    {
      string tryPassword = this.Password?.ToInsecureString();
      AdministrationRights.GarmeVanLoginLevel garmeVanLoginLevel = AdministrationRights.GarmeVanLoginLevel.Failed;
      // A null password, whether nothing was entered or Reset cleared it, skips all checks and
      // leaves the level at Failed.
      if (tryPassword != null)
      {
        // Checks run in order and stop at the first match: the master password or the primary hash
        // gives Normal, the secondary hash gives Restricted; for example, a password matching only
        // the secondary entry yields Restricted.
        if (this.siteRemote.IsMasterPassword(tryPassword))
          garmeVanLoginLevel = AdministrationRights.GarmeVanLoginLevel.Normal;
        else if (GarmeVanLoginViewModel.GetValidatedDerivedKeyInfo(this.config.Security.Password?.Value, out DerivedKeyInfo primaryKeyInfo) && this.cryptography.VerifyPasswordHash(tryPassword, primaryKeyInfo))
          garmeVanLoginLevel = AdministrationRights.GarmeVanLoginLevel.Normal;
        else if (GarmeVanLoginViewModel.GetValidatedDerivedKeyInfo(this.config.Security.Password?.SecondaryPassword?.Value, out DerivedKeyInfo secondaryKeyInfo) && this.cryptography.VerifyPasswordHash(tryPassword, secondaryKeyInfo))
          garmeVanLoginLevel = AdministrationRights.GarmeVanLoginLevel.Restricted;
      }
      return Task.FromResult<AdministrationRights>(new AdministrationRights(this.runtime, this.serviceRuntime, this.config, garmeVanLoginLevel, this.UserName, false));
    }

    static bool GetValidatedDerivedKeyInfo(object value, out DerivedKeyInfo keyInfo)
    {
      // Only a JSON object is converted; a missing value, a plain string or an array gives null,
      // and the caller then skips that hash check.
      JToken token = value as JToken;
      keyInfo = token != null && token.Type == JTokenType.Object ? token.ToObject<DerivedKeyInfo>() : null;
      return keyInfo != null;
    }
  }
}
